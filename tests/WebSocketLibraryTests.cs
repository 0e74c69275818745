using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Daldemex.WTN.Rs485;
using WebSocketLibrary;

namespace Tests
{
    /// <summary>
    /// The jobs of 004_WebSocketLibrary: camera discovery, the camera's timer module over TCP and
    /// the JPEG header reader. Network traffic stays on 127.0.0.1; nothing is broadcast.
    /// </summary>
    [TestClass]
    public class WebSocketLibraryTests
    {
        /// <summary>
        /// Bounds every wait and socket read, so a missing reply or command fails the test instead
        /// of hanging it.
        /// </summary>
        private const int c_TimeoutMs = 3000;

        [TestMethod]
        public void Discovery_RequestBytesAndReplyReachTheOwner()
        {
            // Adapter ID 3 must come back unchanged in the owner callback; the loopback address
            // comes back as strPCNicIPAddress.
            AdapterInfo hAdapterInfo = new AdapterInfo { nAdapterID = 3, hAdapterIPAddress = IPAddress.Loopback };
            UDPBroadcastClient hClient = new UDPBroadcastClient(hAdapterInfo);
            Assert.IsTrue(hClient.CheckThePrivateIPAddressRange(IPAddress.Parse("192.168.1.20")));
            Assert.IsTrue(hClient.CheckTheLinkLocalAddressRange(IPAddress.Parse("169.254.3.4")));
            // The request bytes are pinned exactly, so any change to the request layout fails
            // here.
            CollectionAssert.AreEqual(new byte[] { 0x42, 0x11, 0x00, 0x02, 0x00, 0x00, 0x00, 0x01 }, hClient.CreateThePackage(1));

            FakeDiscoveryOwner hOwner = new FakeDiscoveryOwner();
            hClient.RegisterTheIUDPBroadastClient2Owner(hOwner);
            // No socket exists yet, so nothing is sent: the call only arms the wait for replies.
            hClient.SendTheBroadcastPackage(1);
            // The bind call takes an explicit port, so one is picked first from a probe socket
            // that has already been released.
            int nPort = GetAFreeUdpPort();
            // Create, bind, then begin receiving: receiving needs the bound socket.
            hClient.CreateTheUdpSocket();
            hClient.BindTheNICAdapterToEndpoint(IPAddress.Loopback, nPort);
            hClient.BeginReceiveUdpPacketFrom();
            try
            {
                byte[] byReply = BuildDiscoveryReply();
                // Port 0 lets the OS choose, and the sender's source address is 127.0.0.1.
                using (UdpClient hCamera = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    // A datagram of the wrong size is not reported; only the reply reaches the owner.
                    hCamera.Send(new byte[10], 10, new IPEndPoint(IPAddress.Loopback, nPort));
                    hCamera.Send(byReply, byReply.Length, new IPEndPoint(IPAddress.Loopback, nPort));
                }

                Assert.IsTrue(hOwner.hGotReply.Wait(c_TimeoutMs));
                Assert.AreEqual(3, hOwner.nAdapterID);
                Assert.AreEqual(IPAddress.Loopback, hOwner.hCamIPAddress);
                // Version, MAC, serial number and user name come from reply offsets 144, 18, 224
                // and 240.
                Assert.AreEqual("2.4.1", hOwner.strVersion);
                Assert.AreEqual("00:1A:2B:3C:4D:5E", hOwner.strMac);
                Assert.AreEqual("SN0001", hOwner.strSerialNumber);
                Assert.AreEqual("FinishCam", hOwner.strUserName);
                // Byte 35 of the reply holds the timer-module flag.
                Assert.AreEqual(1, hOwner.nTimerModulIsUsedFlag);
                Assert.AreEqual("127.0.0.1", hOwner.strPCNicIPAddress);
            }
            finally
            {
                // Runs in finally so the bound port is released even when an assert fails.
                hClient.ShutDownTheSocket();
                hClient.CloseTheSocket();
                hClient.Dispose();
            }
        }

        [TestMethod]
        public void TimerModule_CommandsGoOutAsAsciiAndAnswersReachTheInterface()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint.
            TcpListener hListener = new TcpListener(IPAddress.Loopback, 0);
            hListener.Start();
            FakeTimerModuleInterface hFake = new FakeTimerModuleInterface();
            TimerModuleController hController = new TimerModuleController();
            hController.RegisterTheITimerModuleInterface(hFake);
            try
            {
                int nPort = ((IPEndPoint)hListener.LocalEndpoint).Port;
                // The accept is started before connecting, so the wait below covers the whole
                // handshake.
                Task<TcpClient> hAccept = hListener.AcceptTcpClientAsync();
                // Camera ID 7 has to come back as nCamID in every callback.
                Assert.IsTrue(hController.ConnectToTheTimerModule("127.0.0.1", nPort, 7));
                Assert.IsTrue(hAccept.Wait(c_TimeoutMs));
                using (TcpClient hModule = hAccept.Result)
                {
                    NetworkStream hStream = hModule.GetStream();
                    // A command that never arrives throws after the timeout instead of blocking
                    // the read forever.
                    hStream.ReadTimeout = c_TimeoutMs;
                    // The start-up queue begins with the version request, sent bare.
                    Assert.AreEqual("NSF?", ReadAsciiUntil(hStream, "NSF?"));
                    // The prefix and the carriage return are stripped: "NSF1.2.34\r" is reported
                    // as "1.2.34".
                    WriteAscii(hStream, "NSF1.2.34\r");
                    Assert.IsTrue(hFake.hVersion.Wait(c_TimeoutMs));
                    Assert.AreEqual(7, hFake.nCamID);
                    Assert.AreEqual("1.2.34", hFake.strVersion);

                    // The answer freed the queue, so the sync-state request follows.
                    Assert.AreEqual("GETSYNCSTATE?", ReadAsciiUntil(hStream, "GETSYNCSTATE?"));
                    WriteAscii(hStream, "SYNCSTATE:2\r");
                    Assert.IsTrue(hFake.hSyncState.Wait(c_TimeoutMs));
                    Assert.AreEqual(2, hFake.nSyncState);

                    // A blocked falling edge of C0 takes the blocked path.
                    WriteAscii(hStream, "b0017 C0/ 12:00:03.0000 00\r\0");
                    Assert.IsTrue(hFake.hBlocked.Wait(c_TimeoutMs));
                    // Channel and slope arrive as the raw ASCII characters of "C0/": '0' is 48 and
                    // '/' is 47.
                    Assert.AreEqual("48 47 12:00:03.0000", hFake.strBlocked);
                    Assert.IsTrue(hController.ManuallyTimeSyncWithChannelImpulse("12:00:04.0000"));
                    // Checked right after the call returns, so the callback has to run inside
                    // ManuallyTimeSyncWithChannelImpulse.
                    Assert.AreEqual(Tm.c_SYNM, hFake.nSyncMode);
                }
                // The module closed its socket: the controller connects again.
                Task<TcpClient> hAgain = hListener.AcceptTcpClientAsync();
                Assert.IsTrue(hAgain.Wait(c_TimeoutMs));
                // The finally block disposes the controller again, so Dispose must tolerate a
                // second call.
                hController.Dispose();
                hAgain.Result.Close();
            }
            finally
            {
                hController.Dispose();
                hListener.Stop();
            }
        }

        [TestMethod]
        public void JpegHeader_App1FieldsFillTheHeader()
        {
            // 90000123456 is past the int range, so all 64 bits must be read, and it is below
            // 2^53, so the double compare is exact.
            long n64TimeStamp = 90000000000L + 123456;
            List<byte> hJpeg = new List<byte> { 0xFF, 0xD8 };
            // The reader skips APP0 and one more segment, and expects APP1 third.
            hJpeg.AddRange(new byte[] { 0xFF, 0xE0, 0x00, 0x10 });
            hJpeg.AddRange(new byte[14]);
            hJpeg.AddRange(new byte[] { 0xFF, 0xFE, 0x00, 0x04, 0x00, 0x00 });
            // 0x16 = 22 = 2 length bytes + 8 + 1 + 4 + 1 + 2 + 2 + 2; the offsets below count from
            // the 0xFF of the marker.
            hJpeg.AddRange(new byte[] { 0xFF, 0xE1, 0x00, 0x16 });
            hJpeg.AddRange(BitConverter.GetBytes(n64TimeStamp));     // +4, little-endian
            hJpeg.Add(1);                                            // +12 version
            hJpeg.AddRange(BitConverter.GetBytes(500));              // +13 exposure
            hJpeg.Add(0);                                            // +17 gain
            hJpeg.AddRange(BitConverter.GetBytes((short)1000));      // +18 line rate
            hJpeg.AddRange(new byte[] { 0, 0 });                     // +20 rotation, +21 mirroring
            hJpeg.AddRange(BitConverter.GetBytes((short)1501));      // +22 frame count, two bytes
            hJpeg.AddRange(new byte[] { 0xFF, 0xD9 });
            byte[] byJpeg = hJpeg.ToArray();

            JPEG_HDR_C hHeader = new JPEG_HDR_C();
            JPEG_HDR_C hResult = WsImageConverter.NewExtractTheTimeStamp(ref hHeader, byJpeg.Length, byJpeg);

            // The header is filled in place, and the same object is returned.
            Assert.AreSame(hHeader, hResult);
            Assert.AreEqual(n64TimeStamp, hHeader.n64TimeStamp);
            Assert.AreEqual((double)n64TimeStamp, hHeader.db64TimeStamp);
            Assert.AreEqual((short)1000, hHeader.n16LineRate);
            Assert.AreEqual(1501, hHeader.n32FrameCount);
        }

        private static int GetAFreeUdpPort()
        {
            using (UdpClient hProbe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)hProbe.Client.LocalEndPoint).Port;
        }

        /// <summary>
        /// A 256-byte reply in DiscoveryResponse layout: UTF-8 flag, MAC, timer-module flag,
        /// camera address 127.0.0.1 and the text fields.
        /// </summary>
        private static byte[] BuildDiscoveryReply()
        {
            // The size matters, because a datagram of any other length is not reported.
            byte[] byReply = new byte[256];
            byReply[12] = 0x80;
            new byte[] { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E }.CopyTo(byReply, 18);
            byReply[35] = 0x01;
            new byte[] { 127, 0, 0, 1 }.CopyTo(byReply, 44);
            new byte[] { 255, 0, 0, 0 }.CopyTo(byReply, 60);
            Encoding.ASCII.GetBytes("Maker").CopyTo(byReply, 80);
            Encoding.ASCII.GetBytes("Model").CopyTo(byReply, 112);
            Encoding.ASCII.GetBytes("2.4.1").CopyTo(byReply, 144);
            Encoding.ASCII.GetBytes("SN0001").CopyTo(byReply, 224);
            Encoding.ASCII.GetBytes("FinishCam").CopyTo(byReply, 240);
            return byReply;
        }

        /// <summary>
        /// TCP may split or merge writes, so chunks are collected until the text appears. An exact
        /// compare on the result therefore also proves that nothing else was sent with the command.
        /// A closed stream ends the loop with whatever was read.
        /// </summary>
        private static string ReadAsciiUntil(NetworkStream hStream, string strExpected)
        {
            StringBuilder hText = new StringBuilder();
            byte[] byBuffer = new byte[256];
            while (!hText.ToString().Contains(strExpected))
            {
                int nRead = hStream.Read(byBuffer, 0, byBuffer.Length);
                if (nRead == 0)
                    break;
                hText.Append(Encoding.ASCII.GetString(byBuffer, 0, nRead));
            }
            return hText.ToString();
        }

        private static void WriteAscii(NetworkStream hStream, string strText)
        {
            byte[] byText = Encoding.ASCII.GetBytes(strText);
            hStream.Write(byText, 0, byText.Length);
        }

        /// <summary>
        /// Copies the reply, because the client refills the same DiscoveryACamera for each one.
        /// </summary>
        private class FakeDiscoveryOwner : IUDPBroadastClient2Owner
        {
            public ManualResetEventSlim hGotReply = new ManualResetEventSlim(false);
            public int nAdapterID;
            public IPAddress hCamIPAddress;
            public string strVersion, strMac, strSerialNumber, strUserName, strPCNicIPAddress;
            public int nTimerModulIsUsedFlag;

            public void IUBc2OGotDiscoveryResponse(AdapterInfo hAdapterInfo, IPAddress hResponseCamIPAddress, DiscoveryACamera hCameraInfo)
            {
                // Only the first reply is kept, so a later datagram cannot overwrite the fields
                // under assertion.
                if (hGotReply.IsSet)
                    return;
                nAdapterID = hAdapterInfo.nAdapterID;
                hCamIPAddress = hResponseCamIPAddress;
                strVersion = hCameraInfo.strQ7SwVersion;
                strMac = hCameraInfo.strCamMacAddress;
                strSerialNumber = hCameraInfo.strSerialNumber;
                strUserName = hCameraInfo.strCamUserName;
                strPCNicIPAddress = hCameraInfo.strPCNicIPAddress;
                nTimerModulIsUsedFlag = hCameraInfo.nTimerModulIsUsedFlag;
                hGotReply.Set();
            }

            public void IUBc2ODiscoverTimeOutOccurred(AdapterInfo hAdapterInfo)
            {
            }
        }

        private class FakeTimerModuleInterface : ITimerModuleInterface
        {
            public ManualResetEventSlim hVersion = new ManualResetEventSlim(false);
            public ManualResetEventSlim hSyncState = new ManualResetEventSlim(false);
            public ManualResetEventSlim hBlocked = new ManualResetEventSlim(false);
            public int nCamID;
            public string strVersion, strBlocked;
            /// <summary>
            /// -1 starts these outside the values under test, so a callback that never ran still
            /// fails the compares.
            /// </summary>
            public int nSyncState = -1, nSyncMode = -1;

            public void ITmTimerModuleSWVersion(int nCamID, string strTMVersion)
            {
                this.nCamID = nCamID;
                strVersion = strTMVersion;
                hVersion.Set();
            }

            public void ITmAskedSynchronisationState(int nCamID, int nSyncState)
            {
                this.nSyncState = nSyncState;
                hSyncState.Set();
            }

            public void ITmTimerModuleIsConnected(string strConnectionData) { }
            public void ITmTcpExceptionConnectionTimeoutOrAborted(int nNativeErrorCode) { }
            public void ITmTcpMissingMsgAnswerTimeout(TMSendMessage hTMTimeOutSendMessage, int nTimeOutCounter) { }
            public void ITmTcpNativeErrorOnSending(int nNativeErrorCode, string strDetail) { }
            public void ITmNewChannelTransitionEvent(byte byChanID, byte bySlope, string strTime, string strZeroChar) { }
            public void ITmBlockedChannelTransitionEvent(byte byChanID, byte bySlope, string strTime, string strZeroChar)
            {
                strBlocked = byChanID + " " + bySlope + " " + strTime;
                hBlocked.Set();
            }
            public void ITmTimeSynchronizationCommandSent(int nCamID, int nSyncMode) { this.nSyncMode = nSyncMode; }
            public void ITmTimerModuleKAMUSetting(int nCamID, string strKAMUSetting) { }
            public void ITmTimerModuleTcpPortAlreadyInUse(int nCamID) { }
            public void ITmOPTIc3InitMessageFromTimerModule(int nCamID) { }
        }
    }
}
