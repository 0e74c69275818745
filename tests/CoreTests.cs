using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using evdaro.Communication;
using evdaro.Competition;
using IDCam;
using IDCam.Packets;
using LiteDB;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests
{
	/// <summary>
	/// The program's core where it runs without WPF types (IDCam.Settings holds WPF colours and
	/// Competition a WPF image per frame, so CameraManager, Competition and the key table are followed
	/// through the code): the remote port's packet exchange, the pre-impulse frame buffer, the frame storage.
	/// </summary>
	[TestClass]
	public class CoreTests
	{
		string folder;

		[TestInitialize]
		public void CreateFolder()
		{
			folder = Path.Combine(Path.GetTempPath(), "CoreTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
		}

		[TestCleanup]
		public void DeleteFolder()
		{
			Directory.Delete(folder, true);
		}

		[TestMethod]
		public void RemotePort_StartRecordingIn_RecordingStateAndFrameOut()
		{
			int port = CommunicationTests.FreePort();
			// The server as CameraManager opens it from Settings.CommunicationPort; the client as AdditionalTiming's IDCamPort.
			var serverSettings = CommunicationSettings.CreateTcpServer(port, true);
			var clientSettings = CommunicationSettings.CreateTcpClient("127.0.0.1", port, true);
			serverSettings.SerializationMode = clientSettings.SerializationMode = StreamSerializationModes.Binary;
			var server = new Communication(serverSettings);
			var client = new Communication(clientSettings);
			var atServer = new BlockingCollection<object>();
			var atClient = new BlockingCollection<object>();
			server.ObjectReceived += (sender, packet) => atServer.Add(packet);
			client.ObjectReceived += (sender, packet) => atClient.Add(packet);
			try
			{
				server.Connect();
				client.Connect();
				CommunicationTests.WaitFor(() => server.ConnectedClientsCount == 1);

				client.Send(new StartRecording { Timestamp = TimeSpan.FromSeconds(3725.5) });
				Assert.AreEqual(TimeSpan.FromSeconds(3725.5), ((StartRecording)CommunicationTests.Take(atServer)).Timestamp);

				server.Send(new RecordingState { IsRecording = true });
				server.Send(new FrameWithEvaluationMarker { Bib = "17", Source = EvaluationSources.Impulse, Bytes = { new byte[] { 0xFF, 0xD8 } }, ClickedPoint = new System.Windows.Point(12.5, 40), ClickedCameraIndex = 1 });
				Assert.IsTrue(((RecordingState)CommunicationTests.Take(atClient)).IsRecording);
				var frame = (FrameWithEvaluationMarker)CommunicationTests.Take(atClient);
				Assert.AreEqual("17", frame.Bib);
				Assert.AreEqual(EvaluationSources.Impulse, frame.Source);
				CollectionAssert.AreEqual(new byte[] { 0xFF, 0xD8 }, frame.Bytes.Single());
				Assert.AreEqual(new System.Windows.Point(12.5, 40), frame.ClickedPoint);
			}
			finally
			{
				client.Disconnect();
				server.Disconnect();
			}
		}

		[TestMethod]
		public void FrameBuffer_KeepsTheLastSeconds_ImpulseTakesItsWindow()
		{
			var buffer = new FrameBuffer();
			for (int i = 0; i <= 30; i++)
				buffer.Add(new RecordableFrame { Timestamp = Time.FromSeconds(100 + i * 0.1), SequenceNr = i }, Time.FromSeconds(1.5));
			// Frames older than 1.5 s before the newest (103.0) are gone.
			Assert.AreEqual(16, buffer.FrameCount);

			var taken = buffer.Take(Time.FromSeconds(102.0), Time.FromSeconds(102.5));
			CollectionAssert.AreEqual(new[] { 20, 21, 22, 23, 24, 25 }, taken.Select(f => f.SequenceNr).ToArray());
			Assert.AreEqual(10, buffer.FrameCount);
			Assert.AreEqual(0, buffer.Take(Time.FromSeconds(102.0), Time.FromSeconds(102.5)).Count);
		}

		[TestMethod]
		public void RecordedFrame_StoredAsJpegBytes_InTheCameraDatabase()
		{
			var recordable = new RecordableFrame { CameraIndex = 0, Timestamp = new Time("10:15:30.1234", true), SequenceNr = 7, Bitmap = new Bitmap(4, 3) };
			recordable.DestinationFilename = Path.Combine(folder, recordable.Timestamp.ToFileString() + ";" + recordable.SequenceNr + Globals.FrameFilenameExtension);
			// Without bytes the bitmap is stored as JPEG; the camera's bytes are stored as they came.
			var fromBitmap = new DatabaseFrame(recordable);
			using (var image = Image.FromStream(new MemoryStream(fromBitmap.Bytes)))
				Assert.AreEqual(new Size(4, 3), image.Size);
			recordable.Bytes = new byte[] { 1, 2, 3 };

			// As FrameRecordManager stores a frame of a LiteDB competition: whole, and as metadata.
			using (var db = new LiteDatabase(Path.Combine(folder, Globals.DatabaseName)))
			{
				var frame = new DatabaseFrame(recordable);
				db.GetCollection<DatabaseFrame>().Insert(frame);
				db.GetCollection<ReducedDatabaseFrame>().Insert(new ReducedDatabaseFrame { Id = frame.Id, Timestamp = frame.Timestamp });
			}
			using (var db = new LiteDatabase(Path.Combine(folder, Globals.DatabaseName)))
			{
				CollectionAssert.AreEqual(new byte[] { 1, 2, 3 }, db.GetCollection<DatabaseFrame>().FindById(recordable.DestinationFilename).Bytes);
				var metadata = db.GetCollection<ReducedDatabaseFrame>().FindAll().Single();
				Assert.AreEqual(recordable.Timestamp.Value, metadata.Timestamp);
				Assert.AreEqual("10-15-30.1234;7.jpg", Path.GetFileName(metadata.Id));
			}
		}
	}
}
