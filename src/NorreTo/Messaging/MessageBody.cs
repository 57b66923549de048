/*
 * Base for message bodies, which are written and read as one object whose members subclasses
 * supply through three virtual hooks. ReadFrom resets members before reading, so fields absent
 * from the input keep their initialized values. ReadMember is called once for each member key the
 * reader finds.
 */
using System;
using NorreTo.Serialization;

namespace NorreTo.Messaging
{
    public class MessageBody
    {
        public MessageBody()
        {
        }

        public void WriteTo(IObjectWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartObject();
            this.WriteMembers(writer);
            writer.WriteEndObject();
        }

        public void ReadFrom(IObjectReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            this.InitializeMembers();

            // When no object starts here, nothing is read and the members keep their reset values.
            if (reader.ReadStartObject())
            {
                while (reader.ReadNextMemberKey())
                {
                    this.ReadMember(reader);
                }

                reader.ReadEndObject();
            }
        }

        protected virtual void WriteMembers(IObjectWriter writer)
        {
        }

        protected virtual void InitializeMembers()
        {
        }

        protected virtual void ReadMember(IObjectReader reader)
        {
        }
    }
}
