/*
 * Renews the subscriptions of both service clients on a background worker, once immediately and
 * then every 60 seconds, until Stop requests cancellation.
 */
using System;
using System.ComponentModel;
using System.Threading;
using ALTool.Clients;

namespace ALTool
{
	class ConnectKeeper
	{
		readonly ExaminationClient  examineClient;
		readonly ALInfoServiceClient alInfoClient;

		public ConnectKeeper(ExaminationClient examineClient, ALInfoServiceClient alInfoClient)
		{
			this.examineClient = examineClient;
			this.alInfoClient = alInfoClient;
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += OnDoWork;
		}

		BackgroundWorker worker = new BackgroundWorker();

		public void Start()
		{
			worker.RunWorkerAsync();
		}

		public void Stop()
		{
			worker.CancelAsync();
		}

		protected void OnDoWork(object sender, DoWorkEventArgs e)
		{
			// Cancellation is checked only between rounds, so after Stop the loop may run for up
			// to a minute before it ends.
			while (!worker.CancellationPending)
			{
				alInfoClient.SubscribeOnALInfo();
				examineClient.Subcribe();

				Thread.Sleep(TimeSpan.FromSeconds(60));
			}
		}
	}
}
