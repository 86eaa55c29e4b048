using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using ALService.Infrastructure;
using ALService.RemoteControl.Listeners.MSExchange.ADUtils;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils
{
	public abstract class BaseExchangeServer:IExchangeServer
	{
		/// <summary>
		/// Таймаут соединения. Примерное время обработки письма.
		/// </summary>
		public const int ConnectionTimeOut = 300000; // 5 min
		protected string PDomain;
		protected string PExchServer;
		protected string PDomainDNS;
		private readonly MSExchangeOrganization pOrg;
		private bool? pUseSecure;
		private  string pClientAccessUrl;

		protected abstract string SecureUrlStub();

		protected abstract string SecureUrlStub(string Server);

		public bool UseSecure
		{
			// Probed once on first use and cached. A probe that throws is not cached, so the next
			// read tries again.
			get
			{
				if (pUseSecure == null)
				{
					pUseSecure = SendRequestForCheckHTTPS(SecureUrlStub());
				}
				return pUseSecure.Value;
			}
		}

		protected static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain,
																  SslPolicyErrors sslPolicyErrors)
		{
			// Any certificate problem, such as a name mismatch or an untrusted chain, fails
			// validation.
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		protected BaseExchangeServer(string domain, string exchServer, MSExchangeOrganization org)
		{
			PDomain = domain;
			PExchServer = exchServer;
			pOrg = org;
			PDomainDNS = new ADNavigator(domain).CanonicalName;
		}

		public abstract ExchangeServerVersion Version { get; }
 


		public ADNavigator GetADN()
		{
			return  ADNavigator.ExchangeServer(PDomain, PExchServer);
		}

		public abstract IExchangeClientAccessRole GetClientAccessRole(string accessorDomain, string accessorname , string accessorPassword);

		public abstract IExchangeClientAccessRole GetClientAccessRole();

		public string ServerName
		{
			get { return PExchServer; }
		}

		public static HttpWebRequest GetBrowserRequestWithNoCreds(Uri myUri)
		{
			var req = (HttpWebRequest)WebRequest.Create(myUri);
			req.KeepAlive = false;
			req.Timeout = ConnectionTimeOut;
			return req;
		}

		/// <summary>
		/// Возвращает запрос без кредов с указанием таймаута соединения
		/// </summary>
		public static HttpWebRequest GetBrowserRequestWithNoCreds(Uri myUri, int timeout)
		{
			var req = (HttpWebRequest)WebRequest.Create(myUri);
			req.KeepAlive = false;
			req.Timeout = timeout;
			return req;
		}

		protected MSExchangeOrganization Organization
		{
			get { return pOrg; }
		}


		/// <summary>
		/// Returns the first server whose probe completes without throwing, or null if none does.
		/// Servers are tried in the given order; null Servers (none found) gives null.
		/// </summary>
		private  string FindFirstValidURL(string[] Servers)
		{
			string result = null;
			if (Servers == null)
				return result;
			for (int i = 0; i < Servers.Length; i++)
			{
				try
				{
					TraceLog.Instance.TraceInformation(TraceSubsystem.RemoteControl,
													   "FindFirstValidURL, try connect to the server: {0}", Servers[i]);

					SendRequestForCheckHTTPS(SecureUrlStub(Servers[i]));

					TraceLog.Instance.TraceInformation(TraceSubsystem.RemoteControl,
													   "FindFirstValidURL, complite; server: {0}", Servers[i]);

					result = Servers[i];
					break;
				}
				catch (Exception e)
				{
					TraceLog.Instance.TraceInformation(TraceSubsystem.RemoteControl, "FindFirstValidURL server = {0} \nex: {1}", Servers[i], e);
					continue;
				}
			}
			return result;
		}

		protected string GetClientAccessUrl()
		{
			// Cached after the first lookup. A null result is not cached, so the lookup repeats.
			if (pClientAccessUrl == null)
			{
				var servers = pOrg.GetArrayClientAccessRoleDNSForServer(PExchServer);
				pClientAccessUrl = FindFirstValidURL(servers);
			}
			return pClientAccessUrl;
		}

		/// <summary>
		/// Checks whether the server has to be reached over HTTPS.
		/// </summary>
		/// <param name="url">The URL.</param>
		public static bool SendRequestForCheckHTTPS(string url)
		{
			bool httpFailed = false;

			// Replaces the process-wide certificate callback, which affects every HTTPS request
			// made by this process.
			ServicePointManager.ServerCertificateValidationCallback =
				RemoteCertificateValidationCallback;
			try
			{
				
				var cleanErrUri = string.Format(url, "");
				var cleanErrorUri = new Uri(cleanErrUri);

				var cleanErrorReq = GetBrowserRequestWithNoCreds(cleanErrorUri, 30000);

				var cleanErrorRespose = cleanErrorReq.GetResponse();
				cleanErrorRespose.Close();
			}
			catch (WebException webEx)
			{
				var errResp = (HttpWebResponse)webEx.Response;
				if (errResp != null)
				{
					// A 401 over plain http shows the endpoint is reachable without TLS.
					if (errResp.StatusCode == HttpStatusCode.Unauthorized)
					{
						errResp.Close();
						return false;
					}
					else
						errResp.Close();
				}
				// Any other failure, including a missing response, moves on to the https probe.
				httpFailed = true;
			}

			if (!httpFailed) return httpFailed;

			try
			{
				var httpsErrUri = string.Format(url, "s");

				var httpsErrorUri = new Uri(httpsErrUri);
				// создаем запрос
				var httpsErrorReq = GetBrowserRequestWithNoCreds(httpsErrorUri, 30000);
				// отправляем запрос и получаем ответ
				var httpsErrorRespose = httpsErrorReq.GetResponse();
				httpsErrorRespose.Close();
			}
			catch (WebException webEx)
			{
				var errResp = (HttpWebResponse)webEx.Response;
				if (errResp != null)
				{
					if (errResp.StatusCode == HttpStatusCode.Unauthorized)
					{
						errResp.Close();
						return true;
					}
					else
						errResp.Close();
				}
				// Neither scheme reached the endpoint, so the error is rethrown to the caller.
				throw;
			}

			return true;
		}

		public override string ToString()
		{
			return PExchServer;
		}

		public virtual List<ADNavigator> MailStores()
		{
			return  ADNavigator.ExchangeServer(PDomain, PExchServer).NestedMailStroes();
		}

		public bool IsOnLine()
		{
			// The server counts as online only when the Exchange information store service is
			// running. Lookup errors count as offline.
			var exchSrvc = new ServiceController("MSExchangeIS", PExchServer);
			try
			{
				return (exchSrvc.Status == ServiceControllerStatus.Running);
			}
			catch (Exception e)
			{
				TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl, ToString() + ": offline detected. Reason: " + e);
			}
			return false;
		}
	}
}
