/*
 * Sends one request message to a server over HTTP POST and reads the typed reply into a
 * caller-supplied body, with optional per-call encryption, bounded retries and cancellation.
 * SendMessage serializes the header and body through a MessageWriter into a byte array, optionally
 * through an EncryptedSession stream. It posts those bytes, follows a single 302 redirect by hand,
 * then parses the reply with a MessageReader over the matching stream. A shared counter field
 * works as a generation number: each call captures it at start, and CancelPendingRequests raises
 * it, so every earlier call treats itself as canceled at its next check. The HttpClient is created
 * once in the constructor and lives until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using NorreTo.Messaging;
using NorreTo.Serialization.PortableBinary;
using MatchSolitaire.Protocol;
using HttpMessageBody = NorreTo.Messaging.MessageBody;
using FullMessageRequestHeader = MatchSolitaire.Protocol.RequestHeader;
using FullMessageResponseHeader = MatchSolitaire.Protocol.ResponseHeader;

#region HttpMessagingClient

namespace MatchSolitaire.Client
{
    /// <summary>
    /// Messaging channel via HTTP.
    /// </summary>
    internal sealed class HttpMessagingClient : IDisposable
    {
        /// <summary>
        /// Created once per instance; its default headers carry the User-Agent, and the Timeout
        /// property reads and writes its timeout.
        /// </summary>
        private HttpClient _client;
        /// <summary>
        /// Server public key passed to EncryptedSession.Create on each encrypted attempt; the
        /// constructor rejects null.
        /// </summary>
        private byte[] _encryptedSessionKey;
        /// <summary>
        /// Cancellation generation: a token captured before this value was raised is less than it
        /// and so counts as canceled. Example: a call captures 3, CancelPendingRequests raises the
        /// field to 4, and 3 &lt; 4 makes that call throw at its next check, while a call starting
        /// afterward captures 4 and proceeds.
        /// </summary>
        private int _cancelBeforeToken;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="userAgent">User-Agent to report to server.</param>
        /// <param name="protocolVersion">Version number constant indicating the client-server protocol.</param>
        /// <param name="encryptedSessionKey">Server public key for encrypted session.</param>
        public HttpMessagingClient(string userAgent, int protocolVersion, byte[] encryptedSessionKey)
        {
            if (null == encryptedSessionKey)
            {
                throw new ArgumentNullException("encryptedSessionKey");
            }

            this._encryptedSessionKey = encryptedSessionKey;
            // Automatic redirects are off so SendMessage can handle a 302 itself and re-post the
            // same body and session header to the new location.
            HttpClientHandler httpHandler = new HttpClientHandler() { AllowAutoRedirect = false };
            _client = new HttpClient(httpHandler);
            _client.DefaultRequestHeaders.ExpectContinue = false;  // Disable POST 100-continue
            this.UserAgent = userAgent;
            _client.DefaultRequestHeaders.Add("User-Agent", userAgent);
            this.ProtocolVersion = protocolVersion;
        }

        public string UserAgent { get; private set; }
        public int ProtocolVersion { get; private set; }

        public TimeSpan Timeout
        {
            get
            {
                return _client.Timeout;
            }

            set
            {
                _client.Timeout = value;
            }
        }

        /// <summary>
        /// Each attempt gets a fresh header carrying the protocol version; SendMessage then fills
        /// in Authorization.
        /// </summary>
        private FullMessageRequestHeader CreateRequestHeader()
        {
            return new FullMessageRequestHeader
            {
                ProtocolVersion = ProtocolVersion,
            };
        }

        /// <summary>
        /// Synchronization mechanism, get a token so we can check later whether we've been canceled.
        /// </summary>
        private int GetCancelToken()
        {
            return _cancelBeforeToken;
        }

        /// <summary>
        /// Synchronization mechanism, is the specified token cancelled.
        /// </summary>
        private bool IsTokenCanceled(int cancelToken)
        {
            // Strict less-than: a token equal to the current value, taken after the last
            // cancellation, is still live.
            return cancelToken < _cancelBeforeToken;
        }

        /// <summary>
        /// Synchronization mechanism, increment cancellation token count.
        /// </summary>
        private void CancelPendingTokens()
        {
            ++_cancelBeforeToken;
        }

        /// <summary>
        /// Cancel all pending requests & message sends.
        /// </summary>
        public void CancelPendingRequests()
        {
            Trace.Write(3265949254u, "CancelPendingRequests");

            // Raising the generation also stops calls that are waiting out a retry delay or are
            // between awaits, which aborting the HttpClient's in-flight requests alone would not
            // reach.
            CancelPendingTokens();
            _client.CancelPendingRequests();
        }

        /// <summary>
        /// Send message and receive response.
        /// </summary>
        /// <param name="requestUri">The URI of this operation on the remote server, such as 'https://my-server/my-service.asp'.</param>
        /// <param name="credentials">The authorization and message signer for this session.</param>
        /// <param name="request">The request to send to the remote server.</param>
        /// <param name="response">The response sent back by the remote server.</param>
        /// <param name="encrypt">Encrypt the message?</param>
        /// <param name="retryCount">Maximum number of attempts to retry request before throwing.</param>
        public async Task SendMessage<TResponse>(
            Uri requestUri,
            MessageCredentials credentials,
            HttpMessageBody request,
            TResponse response,
            bool encrypt = false,
            int retryCount = 0) where TResponse : HttpMessageBody
        {
            Trace.Write(934255816u, "SendMessage");

            if (null == requestUri)
            {
                throw new ArgumentNullException("requestUri");
            }

            // credentials is dereferenced with no null check, so callers must pass one; its
            // Authorization may be null for an unauthenticated request.
            Authorization authorization = credentials.Authorization;
            IMessageSignerFactory signer = credentials.Signer;

            // Zero marks the first pass; afterwards the delay starts at 250 ms and doubles after
            // each wait, so successive retries wait 250, 500, 1000 ms and so on.
            int retryDelayMs = 0;
            // Captured once per call, so a cancellation at any point, including across retries, is
            // detected.
            int cancelToken = this.GetCancelToken();
            while (true)
            {
                // First time through do not delay, retries have a small delay
                if (retryDelayMs > 0)
                {
                    // We can check here and not have to worry about it coming from cancelToken below
                    if (this.IsTokenCanceled(cancelToken))
                    {
                        // Checked before the wait so a canceled call does not sleep through its
                        // backoff.
                        throw new TaskCanceledException();
                    }

                    await Task.Delay(retryDelayMs);
                    retryDelayMs *= 2;
                }
                else
                {
                    retryDelayMs = 250;
                }

                // No point in sending if we've already been canceled
                if (this.IsTokenCanceled(cancelToken))
                {
                    throw new TaskCanceledException();
                }

                // Declared per attempt so every retry negotiates a new session key and IV, and the
                // finally below disposes that attempt's session.
                EncryptedSession encryptedSession = null;
                byte[] encryptedSessionKey = null;
                byte[] encryptedIV = null;
                try
                {
                    Trace.Write(591703399u);

                    // Negotiate new encrypted session key
                    if (encrypt)
                    {
                        // Get new crypto for session
                        encryptedSession = EncryptedSession.Create(this._encryptedSessionKey);

                        // Send session information to server encrypted with public key from server
                        encryptedSessionKey = encryptedSession.EncryptSessionKey();
                        encryptedIV = encryptedSession.IV;
                    }

                    // Create the request message
                    FullMessageRequestHeader requestHeader = this.CreateRequestHeader();
                    requestHeader.Authorization = authorization;

                    // Write the message bytes
                    byte[] messageBytes;
                    using (MemoryStream messageStream = new MemoryStream())
                    {
                        Stream writerStream = null;
                        try
                        {
                            if (encrypt)
                            {
                                // Need an encrypted stream, so the signature of the message doesn't show anything
                                writerStream = encryptedSession.CreateStreamForWrite(messageStream);
                            }
                            else
                            {
                                writerStream = messageStream;
                            }

                            PortableBinaryObjectWriter writer = new PortableBinaryObjectWriter(writerStream);
                            MessageWriter messageWriter = new MessageWriter(writer, signer);
                            messageWriter.Write(requestHeader, request);
                        }
                        finally
                        {
                            if (null != writerStream)
                            {
                                // Disposal happens before the ToArray call below, so the bytes are
                                // read only once writing is finished; in the unencrypted case this
                                // disposes messageStream itself, and MemoryStream.ToArray still
                                // works after disposal.
                                writerStream.Dispose();
                            }
                        }

                        messageBytes = messageStream.ToArray();
                    }

                    // Make the web request
                    HttpContent content = null;
                    HttpResponseMessage httpResponse = null;

                    // Need to keep reader stream alive until after we're done with the results of the HttpResponse
                    Stream readerStream = null;

                    try
                    {
                        // Body
                        content = new ByteArrayContent(messageBytes);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                        // Send session key as a header
                        if (encrypt)
                        {
                            string headerValue;
                            using (MemoryStream sessionInfoStream = new MemoryStream())
                            {
                                PortableBinaryObjectWriter sessionInfoWriter = new PortableBinaryObjectWriter(sessionInfoStream);

                                // The header value is a small object whose member 1 is the session
                                // key encrypted under the server key and member 2 the IV,
                                // serialized and then Base64-encoded so it fits in an HTTP header.
                                sessionInfoWriter.WriteStartObject();
                                sessionInfoWriter.WriteMember(1, encryptedSessionKey);
                                sessionInfoWriter.WriteMember(2, encryptedIV);
                                sessionInfoWriter.WriteEndObject();

                                headerValue = Convert.ToBase64String(sessionInfoStream.ToArray());
                            }

                            content.Headers.Add("X-ZENTANIX-SessionInfo", headerValue);
                        }

                        httpResponse = await _client.PostAsync(requestUri, content);

                        Trace.Write(2156388691u);
                        // Checked after the await, so a cancellation raised while the post was in
                        // flight stops the call before any response is parsed.
                        if (this.IsTokenCanceled(cancelToken))
                        {
                            throw new TaskCanceledException();
                        }

                        // Apologies: http://stackoverflow.com/questions/4033798/httpwebrequest-301-redirect-fails
                        if (httpResponse.StatusCode == System.Net.HttpStatusCode.Redirect)
                        {
                            Trace.Write(1630915313u, "Redirect");

                            // A relative Location is resolved against the original URI; with no
                            // Location the same URI is posted again.
                            Uri redirectUri = httpResponse.Headers.Location == null ? requestUri : new Uri(requestUri, httpResponse.Headers.Location);
                            IEnumerable<string> sessionInfo = null;
                            if (encrypt)
                            {
                                // The session header is copied before the old content is disposed,
                                // because the new content must carry the same key and IV that
                                // encrypted messageBytes.
                                sessionInfo = new List<string>(content.Headers.GetValues("X-ZENTANIX-SessionInfo"));
                            }

                            httpResponse.Dispose();
                            content.Dispose();

                            // Body
                            content = new ByteArrayContent(messageBytes);
                            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                            if (null != sessionInfo)
                            {
                                content.Headers.Add("X-ZENTANIX-SessionInfo", sessionInfo);
                            }

                            httpResponse = await _client.PostAsync(redirectUri, content);
                        }

                        // Any status other than 200 is treated as failure and thrown, which the
                        // catch below may turn into a retry.
                        if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            Trace.Write(3094565310u, "HTTP {0}", httpResponse.StatusCode);
                            throw new Exception(
                                string.Format(
                                    CultureInfo.InvariantCulture,
                                    "Unexpected response status code {0}.",
                                    httpResponse.StatusCode));
                        }
                        else if (null == httpResponse.Content)
                        {
                            // Shouldn't happen -- server should always return content, even if it's just headers
                            Trace.Write(1070482544u);
                            throw new Exception(
                                string.Format(
                                    CultureInfo.InvariantCulture,
                                    "Unexpected empty response. ({0})",
                                    httpResponse.StatusCode));
                        }

                        // Parse the response message
                        using (Stream contentStream = await httpResponse.Content.ReadAsStreamAsync())
                        {
                            Trace.Write(1839582718u);
                            FullMessageResponseHeader responseHeader = new FullMessageResponseHeader();

                            if (encrypt)
                            {
                                // Uses the same session that encrypted the request, so the reply
                                // is decrypted with that attempt's key and IV.
                                readerStream = encryptedSession.CreateStreamForRead(contentStream);
                            }
                            else
                            {
                                readerStream = contentStream;
                            }

                            PortableBinaryObjectReader reader = new PortableBinaryObjectReader(readerStream);
                            MessageReader messageReader = new MessageReader(reader, signer);

                            // Fills both the local response header and the caller's response
                            // object in place; the caller sees the parsed fields through the
                            // object it passed in.
                            messageReader.Read(responseHeader, response);

                            // An update-required code becomes ProtocolNotSupportedException, which
                            // goes through the same retry handling as any other failure.
                            if (responseHeader.ErrorCode == ResponseErrorCode.UpdateRequired)
                            {
                                throw new ProtocolNotSupportedException();
                            }

                            Trace.Write(1070482537u);
                        }
                    }
                    finally
                    {
                        if (null != httpResponse)
                        {
                            httpResponse.Dispose();
                        }

                        if (null != content)
                        {
                            content.Dispose();
                        }

                        // readerStream either is contentStream, already disposed by the using
                        // block, or wraps it for decryption; disposing it here also closes that
                        // wrapper.
                        if (null != readerStream)
                        {
                            readerStream.Dispose();
                        }
                    }

                    // All done!
                    retryCount = 0;
                    content = null;
                    httpResponse = null;
                    readerStream = null;
                }
                catch
                {
                    Trace.Write(834562570u);

                    // With no retries left the original exception is rethrown unchanged; otherwise
                    // it is swallowed and the loop tries again after the backoff delay. Example:
                    // retryCount 2 allows up to three attempts.
                    if (retryCount <= 0)
                    {
                        throw;
                    }
                }
                finally
                {
                    if (null != encryptedSession)
                    {
                        // Disposed after every attempt, success or failure, since each attempt
                        // creates its own session.
                        encryptedSession.Dispose();
                    }
                }

                // Reached on success, where retryCount was set to 0, or after a caught failure
                // with retries left; only the first case ends the loop here.
                if (retryCount <= 0)
                {
                    break;
                }

                Trace.Write(1671064065u, "Retry SendMessage");
                --retryCount;
            }
        }

        public void Dispose()
        {
            Trace.Write(4101510611u);

            // HttpClient owns the handler built in the constructor by default, so this disposes
            // both and the instance cannot send afterward.
            _client.Dispose();
        }
    }
}
#endregion
