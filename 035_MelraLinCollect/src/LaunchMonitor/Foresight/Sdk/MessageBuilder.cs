using System;
using System.Text;

namespace MelraLin.Collect.LaunchMonitor.Foresight.Sdk
{
    /// <summary>
    /// Holds a message as a message-id pair plus an ordered list of name=value pairs. This one type
    /// serves both outgoing and incoming messages.
    /// </summary>
    public class MessageBuilder
    {
        private readonly MessagePair _msgID;
        private readonly MessagePairList _messagePairs = new MessagePairList();
        private readonly UTF8Encoding _utf8 = new UTF8Encoding();

        //
        // Constructor for building a message to send to the the SMI Dll.
        // This constructor creates a message with the message ID only.
        // MessagePairs are added to the message before sending the messgae to the SMI
        //
        public MessageBuilder(MessagePair msgId)
        {
            _msgID = msgId;
        }

        //
        // Constructor for a message received from the SMI Dll.
        // This constructor parses the message from the Dll. The byte array
        // contains the message id in the form 'Name=Value'
        //
        public MessageBuilder(char[] msgFromSdk)
        {
            // Round-trips the chars through UTF-8 bytes. Trailing '\0' chars in the buffer survive
            // this, but the parser stops at the last '\n', so they are ignored.
            var msg = new byte[_utf8.GetByteCount(msgFromSdk, 0, msgFromSdk.Length)];
            _utf8.GetBytes(msgFromSdk, 0, msgFromSdk.Length, msg, 0);
            var MsgStr = _utf8.GetString(msg);

            ParseMsgFromSdkDll(MsgStr);

            // On an incoming message the id comes from the MSGID pair in the body. When the pair
            // is absent, the id value is null.
            var msgIdStr = GetMessageValue(MessageDefs.SMI_MSG_ID_TAG);

            _msgID = new MessagePair(MessageDefs.SMI_MSG_ID_TAG, msgIdStr);
        }

        //
        // Add a paramter value pair to a message before sending the message to the SMI */
        //
        public void AddMessagePair(string name, string value)
        {
            _messagePairs.Add(new MessagePair(name, value));
        }

        //
        // This function returns the assembled message in the format SMI expects to
        // read
        //
        public char[] BuildMessage()
        {
            // Add the carraige return to the ID pair since it doesn't have one
            var msgStr = _msgID.name + "=" + _msgID.value + "\n";

            // Each pair is written as name=value followed by '\n', in insertion order. The format
            // is the same one ParseMsgFromSdkDll reads back.
            foreach (MessagePair pair in _messagePairs)
            {
                msgStr += pair.name + "=";
                msgStr += pair.value + "\n";
            }
            var msg = _utf8.GetBytes(msgStr);

            // The bytes are decoded straight back, so the result holds the same characters as
            // msgStr.
            return _utf8.GetChars(msg);
        }

        //
        // Return the message ID
        //
        public string GetMessageID()
        {
            return _msgID?.value;
        }

        //
        // This function will parse the message pair out of the message unassembled
        // by the  parseMsgFromSdkDll function.
        //
        public string GetMessageValue(string NameTag)
        {
            // When a name occurs more than once, the first value is returned. A missing name
            // returns null.
            return _messagePairs.GetValue(NameTag);
        }

        //
        // Returns the number of parameters in a message. Used when receiving
        // to determine if all the paramters asked for in the message are available
        //
        public int GetNumMessagePairs()
        {
            return _messagePairs.Count;
        }

        //
        // This function parses the message from the DLL into a pair list of
        // params and values.
        // Each param has the following form : "name=value"
        // Each param is separated by a carraige return char '\n'
        // when a message is received from the Smi Dll.
        //
        private void ParseMsgFromSdkDll(string MsgStr)
        {
            var EqualsIndex = 0;
            var ReturnIndex = 0;
            var CurIndex = 0;

            _messagePairs.Clear();

            while (true)
            {
                // Get the parameter from the message
                EqualsIndex = MsgStr.IndexOf('=', CurIndex);

                // With no '=' left, parsing stops. A trailing fragment without '=' is dropped.
                if (EqualsIndex == -1)
                    break;

                var Param = MsgStr.Substring(CurIndex, (EqualsIndex - CurIndex));
                Param = Param.Trim();

                // Get the value for the parameter
                CurIndex = EqualsIndex + 1;
                ReturnIndex = MsgStr.IndexOf('\n', CurIndex);

                // A final pair that has no closing '\n' is discarded. For example, "A=1\nB=2"
                // yields only A.
                if (ReturnIndex == -1)
                    break;

                // The name and the value are both trimmed, so " A = 1 \r\n" gives the pair A and
                // 1.
                var Value = MsgStr.Substring(CurIndex, (ReturnIndex - CurIndex));
                Value = Value.Trim();

                CurIndex = ReturnIndex + 1;
                AddMessagePair(Param, Value);
            }
        }
    }
}
