/*
 * Parses a remote-control message, given as HTML or plain text, into a
 * RemoteControlMessageParseResult.
 */
namespace ALService
{
	internal interface IRemoteControlMessageParser
	{
		RemoteControlMessageParseResult Parse(string msg, bool isHtml);
	}
}
