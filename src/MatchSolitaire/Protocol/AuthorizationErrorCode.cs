/*
 * Authorization results: Success is 0, the two failures are negative, and positive values name
 * specific conditions such as an invalid PIN.
 */
namespace MatchSolitaire.Protocol
{
    public enum AuthorizationErrorCode
    {
        NotSupported = -2,

        Fail = -1,

        Success = 0,

        EmailConfirmationRequired = 1,

        InvalidEmail = 2,

        RegistrationNotFound = 3,

        InvalidPin = 4,
    }
}
