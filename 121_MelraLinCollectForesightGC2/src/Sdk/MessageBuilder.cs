using System.Text;
using System;

namespace MelraLin.Collect.ForesightGC2.Sdk
{
	/// <summary>
	/// This object builds or breaks messages between the application and the sdk dll.
	/// It contains a list of message pairs, which are of the form NAME = VALUE<CR>.
	/// </summary>
	public sealed class MessageBuilder
	{
		/// <summary>
		/// Constructor, typically used to build messages to send to the
		/// device manager
		/// </summary>
		/// <param name="msgId"></param>
		public MessageBuilder(MessagePair msgId)
		{
			_msgID = msgId;
		}

		/// <summary>
		/// Constructor, typically used to decompose messages from the device 
		/// manager 
		/// </summary>
		/// <param name="msgFromSdk"></param>
		public MessageBuilder(char[] msgFromSdk)
		{
			// The char array is round-tripped through UTF-8 so the text is parsed as a string; the
			// byte buffer is sized by the UTF-8 byte count, so chars of several bytes fit.
			byte[] bytes = new byte[_utf8.GetByteCount(msgFromSdk, 0, msgFromSdk.Length)];
			_utf8.GetBytes(msgFromSdk, 0, msgFromSdk.Length, bytes, 0);
			string returnMsg = _utf8.GetString(bytes);

			// Parsing must run before the MSGID lookup below, since that lookup reads the list
			// this call fills.
			ParseMsgFromSdkDll(returnMsg);

			// If the message has no MSGID pair this is null, and the stored id then carries a null
			// value.
			string msgId = GetMessageValue("MSGID");
			_msgID = new MessagePair("MSGID", msgId);
		}

		/*
		 *  Public Methods
		 */

		/// <summary>
		/// Add a message pair object to the internal list.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void AddMessagePair(string name, string value)
		{
			_messagePairs.Add(new MessagePair(name, value));
		}

		/// <summary>
		/// Build a message to send to the Device Manager
		/// </summary>
		public char[] BuildMessage()
		{
			byte[] utf8Bytes;
			string messageString;

			// The id pair always goes first, then the added pairs in insertion order, each ending
			// with a newline, e.g. "MSGID=103\nDUMMY_DATA=0\n".
			messageString = _msgID.name + "=" + _msgID.value + "\n";
			foreach (MessagePair mp in _messagePairs)
			{
				messageString = messageString + mp.name + "=";
				messageString = messageString + mp.value + "\n";
			}

			utf8Bytes = _utf8.GetBytes(messageString);

			return _utf8.GetChars(utf8Bytes);
		}

		/// <summary>
		/// Get the value of the message ID
		/// </summary>
		public string GetMessageID()
		{
			// The null-conditional yields null rather than throwing when no id was set.
			return _msgID?.value;
		}

		/// <summary>
		/// Get the value associated with a given name tag inside the
		/// message.
		/// </summary>
		public string GetMessageValue(string NameTag)
		{
			// Returns the first pair with an exact, case-sensitive name match, or null when the
			// tag is absent.
			return _messagePairs.GetValue(NameTag);
		}

		/// <summary>
		/// Get the Number of message pairs that are currently inside 
		/// our internal list
		/// </summary>
		public int GetNumMessagePairs()
		{
			return _messagePairs.Count;
		}

		/*
		 *  Private Methods
		 */

		/// <summary>
		/// parse the message sent from the launch monitor into a series of
		/// message pairs, an internal list is built.
		/// </summary>
		private void ParseMsgFromSdkDll(string MsgStr)
		{
			int pos;

			int startPos = 0;

			// The list is rebuilt from scratch each time.
			_messagePairs.Clear();

			while (true)
			{
				pos = MsgStr.IndexOf('=', startPos);
				// No further '=' means no more pairs; any trailing text is dropped.
				if (pos == -1)
					break;

				string name = MsgStr.Substring(startPos, pos - startPos);
				name = name.Trim();

				startPos = pos + 1;

				pos = MsgStr.IndexOf('\n', startPos);
				// A final pair without a closing newline is discarded, so a message must end with
				// "\n" for its last value to be kept.
				if (pos == -1)
					break;

				string value = MsgStr.Substring(startPos, pos - startPos);
				// Trim removes a '\r' before the newline, so CRLF-terminated lines parse the same
				// as LF ones.
				value = value.Trim();

				startPos = pos + 1;

				// A duplicate name is added again; lookups see only the first occurrence.
				AddMessagePair(name, value);
			}
		}

		private readonly MessagePair _msgID;
		private readonly MessagePairList _messagePairs = new MessagePairList();
		private readonly UTF8Encoding _utf8 = new UTF8Encoding();
	}

	/// <summary>
	/// Class to track name tagged message pairs.
	/// </summary>
	public sealed class MessagePair
	{
		public readonly string name;
		/// <summary>
		/// Left writable, unlike the name, so a pair's value can be changed after creation.
		/// </summary>
		public string value;

		public MessagePair(string Name, string Value)
		{
			name = Name;
			value = Value;
		}
	}

	/// <summary>
	/// Class to build a list of MessagePair objects
	/// </summary>
	public sealed class MessagePairList : System.Collections.ArrayList
	{
		public string GetValue(string NameTag)
		{
			foreach (MessagePair mp in this)
			{
				if (mp.name == NameTag)
				{
					return mp.value;
				}
			}
			return null;
		}
	}
}
