/*
 * Parses a MIME Content-Type value into a parameter dictionary and a MIMEMessageContentType
 * category. The media type before the first semicolon picks the category unless a name parameter
 * is present, and Boundary exposes the multipart delimiter from the parsed parameters.
 */
using System;
using System.Collections.Generic;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
	public class ContentType
	{
		public Dictionary<String, String> Headers = new Dictionary<String, String>();
		public MIMEMessageContentType Type;

		/// <summary>
		/// Parses a Content-Type header value, extracts its parameters and determines the type of the part.
		/// </summary>
		public void ParseContentType(String val)
		{
			// Content-Type:text/plain; charset="Windows-1251"; _x000d_ format=flowed; _x000d_ x-avp="plain"
			var parts = val.Split(new Char[] { ';' });

			// Index 0 holds the media type, so parameters start at index 1; pieces with no '=' or
			// with '=' first are skipped.
			for (int i = 1; i < parts.Length; i++)
			{
				int ieq = parts[i].IndexOf('=');
				if (ieq > 0)
				{
					var name = parts[i].Substring(0, ieq).Trim(new Char[] { '\x9', '\xD', '\xA', ' ' }).ToLower();
					var value = parts[i].Substring(ieq + 1).Trim(new Char[] { '\x9', '\xD', '\xA', ' ', '"' });
					Headers[name] = MIMEMessageBodyContainer.DecodeString(value);
				}
			}

			// A name parameter makes the part an attachment whatever its media type; the media
			// type is matched untrimmed after lowercasing.
			if (Headers.ContainsKey("name"))
				Type = MIMEMessageContentType.Att;
			else switch (parts[0].ToLower())
				{
					case "multipart/related":
						Type = MIMEMessageContentType.Relative;
						break;
					case "multipart/report":
						Type = MIMEMessageContentType.Report;
						break;
					case "multipart/mixed":
						Type = MIMEMessageContentType.Mixed;
						break;
					case "multipart/alternative":
						Type = MIMEMessageContentType.Alternative;
						break;
					case "text/html":
						Type = MIMEMessageContentType.HTML;
						break;
					case "text/plain":
						Type = MIMEMessageContentType.Text;
						break;
					case "message/rfc822":
						Type = MIMEMessageContentType.Message;
						break;
					case "text/rfc822-headers":
					case "message/delivery-status":
						Type = MIMEMessageContentType.SkipingPart;
						break;
					// Any unrecognised media type is handled as an attachment.
					default:
						Type = MIMEMessageContentType.Att;
						break;
				}
		}

		public String Boundary
		{
			get
			{
				if (!Headers.ContainsKey("boundary"))
					return null;
				return Headers["boundary"];
			}
		}
	}
}
