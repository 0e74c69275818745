/*
 * Pulls still images from a camera over HTTP and feeds each one into the base capture pipeline.
 * Start cancels any earlier run, then on a pool task builds an HttpClient with its own cookie
 * container, fetches the base page to pick up the session cookie, requests the session page, posts
 * the login form and finally loops in Receiver. The cancellation source is the shared state: a
 * non-null source means running, and Stop cancels and clears it. Failures during a run are
 * reported through connection-state events rather than thrown to the caller of Start.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using evdaro.Assorted;
using evdaro.Logging;

namespace evdaro.CameraCapture
{
	public class AircamCameraCapture : CameraCapture
	{
		private AircamCameraCaptureSettings _settings;
		private HttpClient _httpClient;
		private string _sessionId;
		/// <summary>
		/// Non-null exactly while a run is active. IsRunning depends on it and Stop clears it, so
		/// the background loop works from its own copy of the token.
		/// </summary>
		private System.Threading.CancellationTokenSource _cancellationTokenSource;

		public AircamCameraCaptureSettings Settings
		{
			get { return _settings; }
			set { _settings = value; }
		}

		public AircamCameraCapture(ISynchronizeInvoke dispatcher, AircamCameraCaptureSettings settings) : base(dispatcher, settings)
		{
			this.Settings = settings;
		}

		public override string ToString()
		{
			return "Aircam " + this.Settings?.ToString();
		}

		public override void Start()
		{
			// Restarting cancels the earlier run's token before a new source and client replace
			// the fields.
			if (IsRunning) Stop();
			this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });

			this._cancellationTokenSource = new System.Threading.CancellationTokenSource();
			Task.Run(async () =>
			{
				try
				{
					CookieContainer cookieContainer = new CookieContainer();
					// The container is kept so InitialGetAsync can read the session cookie the
					// server sets. The same container sends that cookie back on every later
					// request.
					_httpClient = new HttpClient(new HttpClientHandler { CookieContainer = cookieContainer });

					// Zero or a negative value leaves HttpClient's default timeout in place. The
					// default settings give 5000 ms.
					if (Settings.TimeoutMilliseconds > 0)
					{
						_httpClient.Timeout = TimeSpan.FromMilliseconds(Settings.TimeoutMilliseconds);
					}

					// The order matters: the session id must be known before Login puts it in the
					// form body, and Receiver only runs after a successful login.
					await InitialGetAsync(cookieContainer);
					await ConfirmUserLevelAsync();
					await Login();
					await Receiver();
				}
				catch (Exception ex)
				{
					// A failure in any setup step, or an exception escaping Receiver, ends the run
					// as Disconnected with the cause attached. IsRunning still reports true until
					// Stop is called.
					this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = ex });
				}
			}, _cancellationTokenSource.Token);
		}

		private async Task InitialGetAsync(CookieContainer cookieContainer)
		{
			HttpResponseMessage initialResponse = await _httpClient.GetAsync(Settings.BaseUrl);
			initialResponse.EnsureSuccessStatusCode();

			// If the AXIS2_SESSIONID cookie is absent, the id stays null and Login sends an empty
			// value. SingleOrDefault throws if more than one such cookie matches the base URL.
			this._sessionId = cookieContainer.GetCookies(Settings.BaseUrl).Cast<Cookie>().SingleOrDefault(cookie => cookie.Name == "AXIS2_SESSIONID")?.Value;
		}

		private async Task ConfirmUserLevelAsync()
		{
			HttpResponseMessage response = await this._httpClient.GetAsync(new Uri(Settings.BaseUrl, "view/session.shtml"));
			response.EnsureSuccessStatusCode();
		}

		private async Task Login()
		{
			// Missing credentials fail the run here, before anything is posted.
			if (string.IsNullOrEmpty(Settings.Username) || string.IsNullOrEmpty(Settings.Password))
			{
				throw new InvalidOperationException("Username and Password are required.");
			}

			// The username and password are percent-escaped, but the session id is appended as is.
			var content = new StringContent("username=" + Uri.EscapeDataString(Settings.Username) + "&password=" + Uri.EscapeDataString(Settings.Password) + "&l=&AXIS2_SESSIONID=" + this._sessionId);
			content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");

			// Send the POST request for login
			HttpResponseMessage response = await this._httpClient.PostAsync(new Uri(Settings.BaseUrl, "j_security_check"), content);
			response.EnsureSuccessStatusCode();
			string responseContent = await response.Content.ReadAsStringAsync();

			// The outcome is read from the body, since a success status alone does not mean the
			// login worked. A body without either marker is quoted in the exception message.
			if (responseContent.Contains("<LOGIN_SUCCESS_1>"))
			{
				// login succeeded
				return;
			}
			else if (responseContent.Contains("<LOGIN_FAILED>"))
			{
				throw new System.Security.Authentication.AuthenticationException("Invalid username or password.");
			}
			else
			{
				throw new System.Security.Authentication.AuthenticationException("Login failed: " + responseContent);
			}
		}

		private async Task Receiver()
		{
			// The token is read once, so a later Stop, which nulls the field, still cancels this
			// loop through its own copy. Without a source, the token starts cancelled and the loop
			// body never runs.
			System.Threading.CancellationToken cancellationToken = this._cancellationTokenSource?.Token ?? new System.Threading.CancellationToken(true);
			while (!cancellationToken.IsCancellationRequested)
			{
				try
				{
					// Connecting and then Connected are raised for every frame, so listeners see
					// two state changes per fetched image.
					OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });
					byte[] data = await this._httpClient.GetByteArrayAsync(Settings.Url);
					OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connected });

					UpdateFramerate();

					// The timestamp is taken after the download finishes, so it marks the image's
					// arrival rather than the request.
					evdaro.Competition.Time frameTime = evdaro.Competition.Clock.CurrentTime;
					using (MemoryStream ms = new MemoryStream(data))
					{
						// The stream is disposed as soon as the handler returns, so handlers must
						// read it before returning.
						OnBytesForFrameReceived(ms, frameTime);
					}
					continue;
				}
				catch (System.Threading.ThreadAbortException)
				{
					break;
				}
				catch (WebException ex)
				{
					// A 401 is reported with a localized message instead of the raw exception. The
					// loop then retries like any other failure.
					if (ex.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.Unauthorized)
					{
						this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = new Exception(Localization.Strings.UnauthorizedAccess) });
					}
					else
					{
						this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = ex });
					}
				}
				catch (Exception ex)
				{
					this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = ex });
				}

				// This pause follows a failed pass only; a good frame goes straight on to the next.
				System.Threading.Thread.Sleep(3000);
			}
		}

		public override void Stop()
		{
			if (!IsRunning) return;
			_cancellationTokenSource.Cancel();
			_cancellationTokenSource = null;

			this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected });
		}

		public override bool IsRunning
		{
			get { return this._cancellationTokenSource != null; }
		}
	}

}
