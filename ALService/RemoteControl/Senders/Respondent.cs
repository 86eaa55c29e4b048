using System;
using System.Collections.Generic;
using System.Linq;
using ALService.Infrastructure;

namespace ALService.RemoteControl.Senders
{
	/// <summary>
	/// Sends the reply to retention request
	/// </summary>
	internal abstract class Respondent : ISender
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Respondent"/> class.
		/// </summary>
		/// <param name="responseAddresses">Адреса, куда надо отослать ответ</param>
		/// <param name="subject"> The subject</param>
		public Respondent(IEnumerable<string> responseAddresses, string subject, string sourceBody)
		{
			ResponseAddresses = responseAddresses;
			Subject = subject;
			SourceBody = sourceBody;
		}

		/// <summary>
		/// Gets the source body.
		/// </summary>
		/// <value>The source body.</value>
		public string SourceBody { get; protected set; }

		/// <summary>
		/// Gets the response addresses.
		/// </summary>
		/// <value>The response addresses.</value>
		public IEnumerable<string> ResponseAddresses { get; protected set; }

		/// <summary>
		/// Gets the subject.
		/// </summary>
		/// <value>The subject.</value>
		public string Subject { get; protected set; }

		/// <summary>
		/// Gets the re subject.
		/// </summary>
		/// <value>The re subject.</value>
		protected string ReSubject
		{
			get
			{
				return string.Format(RemoteControlStrings.Subject, Subject);
			}
		}

		/// <summary>
		/// Responses the specified text.
		/// </summary>
		/// <param name="text">The text.</param>
		public virtual void Response(string text)
		{
			Response(ReSubject, text);
		}

		/// <summary>
		/// Responses the specified subject.
		/// </summary>
		/// <param name="subject">The subject.</param>
		/// <param name="text">The text.</param>
		public virtual void Response(string subject, string text)
		{
			// Sends to every address in turn. The first failure is logged as a warning and skips
			// the addresses after it, so delivery can be partial.
			try
			{
				ResponseAddresses.ToList().ForEach(x => SendMessage(x, subject, text));
			}
			catch (Exception ex)
			{
				TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl, ex);
			}
		}

		public abstract void SendMessage(string to, string subject, string text);
	}
}
