using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Webkit;
using System.IO;
using System;
using System.Text;
using System.Net;
using Java.Lang;
using Java.Net;
using Java.IO;
using System.Collections.Generic;

namespace com.evrenia.roedroid
{
	/// <summary>
	/// Fire-and-forget server calls. Each starts an APITask and returns true at once, before the
	/// request finishes, so callers never see the outcome.
	/// </summary>
	public static class API
	{
		#region API Routines

		/// <summary>
		/// Settings builds the URL from on and regId.
		/// </summary>
		public static bool Setnotifications(bool on, string regId)
		{

			string url = Settings.GetNotfAPIUrl(on, regId);
			APITask api = new APITask(url);
			api.Execute("");

			return true;
		}

		/// <summary>
		/// Settings builds the purchase URL from the order and signature.
		/// </summary>
		public static bool Purchase(string ord, string sig)
		{

			string url = Settings.GetPurchAPIUrl(ord, sig);
			APITask api = new APITask(url);
			api.Execute("");

			return true;
		}

		public static bool RecAct(string email)
		{

			string url = Settings.GetActRecUrl(email);
			// Records the device id alongside the recovery request.
			Log.Event(Log.EventTypeEnum.ACTREC, "API", string.Format("DeviceId: {0}", Settings.UId));
			APITask api = new APITask(url);
			api.Execute("");

			return true;
		}

		#endregion
	}

	#region APITask


	partial class APITask : Android.OS.AsyncTask
	{
		/// <summary>
		/// These are filled in by DoInBackground. ErrorInfo holds any exception it caught.
		/// </summary>
		public System.Exception ErrorInfo { get; set; }
		public string URL { get; set; }
		public HttpStatus ResponseCode { get; set; }
		public string ResponseMessage { get; set; }
		public string ResponseData { get; set; }

		public APITask(string url)
		{
			URL = url;
		}

		/// <summary>
		/// The request and what came of it, for the error log.
		/// </summary>
		public string GetErrorInfo()
		{
			return string.Format("url:{0} responseCode:{1} responseMessage:{2} error:{3}",
				URL, ResponseCode, ResponseMessage, ErrorInfo == null ? "" : ErrorInfo.Message);
		}

		/// <summary>
		/// Implement this method to perform a potentially long-running operation on a background
		/// thread. Subclasses must implement this method.
		/// </summary>
		/// <param name="params">The parameters of the task.</param>
		/// <returns>A result.</returns>
		/// <remarks>
		/// Moving from Java to C#, we need to overload various AsyncTask methods.  Here's what
		/// the documentation states:
		///
		/// DoInBackground, which is called from <see cref="Java.Lang.Thread" />.
		///
		/// This is invoked on a background thread. The specified parameters are the parameters passed
		/// to <see cref="Android.OS.AsyncTask{TParams,TProgress,TResult}.Execute(object[])" /> by the caller of this task.
		///
		/// This method can call PublishProgress(TProgress...) to publish updates on the UI thread.
		/// </remarks>
		protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
		{
			// Stays an empty string if anything throws before a response is read.
			Java.Lang.String result = new Java.Lang.String("");
			ResponseData = null;
			try
			{
				// Sent as the Cookie header. The log records only whether it is set, never its
				// value.
				string cookie = Settings.GetAuthCookie();
				Log.Info(this, "Cookie: " + (string.IsNullOrEmpty(cookie) ? "none" : "set"));

				Log.Info(this, "DoInBackground: starting connection");
				Dictionary<string, string> dic = new Dictionary<string, string>();
				dic["url"] = URL;
				Log.Event(Log.EventTypeEnum.API, this, dic);

				URL url = new URL(URL);
				Java.Net.HttpURLConnection urlConn = (Java.Net.HttpURLConnection)url.OpenConnection();
					
				// The request body is empty. The call's data travels in the URL and the uid and
				// Cookie headers.
				byte[] data = Util.GetBytes("");

				urlConn.DoInput = true;
				urlConn.DoOutput = true;
				urlConn.RequestMethod = "POST";
				urlConn.SetRequestProperty("uid", Settings.UId);
				urlConn.SetRequestProperty("Cookie", cookie);
				urlConn.SetRequestProperty("Content-Length", data.Length.ToString());
				urlConn.UseCaches = false;

				// The output stream must be written and closed before ResponseCode is read.
				Stream os = urlConn.OutputStream;
				os.Write(data, 0, data.Length);
				os.Flush();
				os.Close();
					
				System.Text.StringBuilder s = new System.Text.StringBuilder();
				// Reading ResponseCode completes the request.
				ResponseCode = urlConn.ResponseCode;
				ResponseMessage = urlConn.ResponseMessage;
				// The body is read only on 200. For any other status, ResponseData ends empty and
				// only the code and message are kept.
				if (ResponseCode == HttpStatus.Ok)
				{
					Stream its = urlConn.InputStream;
					var r = new Java.IO.BufferedReader(new Java.IO.InputStreamReader(its));
					string line = null;
					// Lines are joined without their line breaks.
					while((line = r.ReadLine()) != null)
					{
						s.Append(line);
					}
					r.Close();
				}
				ResponseData = s.ToString();
				result = new Java.Lang.String(ResponseData);
				Dictionary<string, string> dic2 = new Dictionary<string, string>();
				dic2["responseCode"] = ResponseCode.ToString();
				dic2["response"] = ResponseData;
				Log.Event(Log.EventTypeEnum.API, this, dic2);
				urlConn.Disconnect();
			}
			catch (System.Exception ex)
			{
				// The exception is stored and logged, not rethrown.
				ErrorInfo = ex;
				Log.Error(
					Log.ErrorClassEnum.API,
					this,
					string.Format("DoInBackground: Error! message:{0}",
					GetErrorInfo()),
					ex
				);
			}
			return result;
		}

		/// <summary>
		/// Runs on the UI thread after DoInBackground. The specified result is the value returned by DoInBackground.
		///
		/// This method won't be invoked if the task was cancelled.
		/// </summary>
		/// <param name="result">The result of the operation computed by DoInBackground.</param>
		/// <remarks>
		/// Moving from Java to C#, we need to overload various AsyncTask methods.  Here's what
		/// the documentation states:
		///
		/// OnPostExecute, which is invoked on the UI thread after the background computation finishes.
		/// The result of the background computation is passed to this step as a parameter.
		/// </remarks>

		protected override void OnPostExecute(Java.Lang.Object result)
		{
			base.OnPostExecute(result);
		}

		/// <summary>
		/// Runs on the UI thread before DoInBackground.
		/// </summary>
		/// <remarks>
		/// Moving from Java to C#, we need to overload various AsyncTask methods.  Here's what
		/// the documentation states:
		///
		/// OnPreExecute, which is invoked on the UI thread before the task is executed.
		/// This step is normally used to setup the task, for instance by showing a progress bar
		/// in the user interface.
		/// </remarks>
		protected override void OnPreExecute()
		{
			base.OnPreExecute();
		}

		/// <summary>
		/// Runs on the UI thread after PublishProgress(TProgress...) is invoked. The
		/// specified values are the values passed to PublishProgress(TProgress...).
		/// </summary>
		/// <param name="values">The values indicating progress.</param>
		/// <remarks>
		/// Moving from Java to C#, we need to overload various AsyncTask methods.  Here's what
		/// the documentation states:
		///
		/// OnProgressUpdate, which is invoked on the UI thread after a call to publishProgress(TProgress...).
		/// The timing of the execution is undefined.
		/// </remarks>
		protected override void OnProgressUpdate(params Java.Lang.Object[] values)
		{
			base.OnProgressUpdate(values);
		}

	}

	#endregion
}
