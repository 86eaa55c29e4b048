/*
 * SendMessage names a recipient; neither Response overload takes an address, and the second one
 * also omits the subject.
 */
namespace ALService.RemoteControl.Senders
{
    interface ISender
    {
        void SendMessage(string to, string subject, string text);
        void Response(string subject, string text);
        void Response(string text);
    }
}
