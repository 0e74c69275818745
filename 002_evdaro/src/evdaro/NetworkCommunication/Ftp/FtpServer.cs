/*
 * Defines callbacks for an FTP upload's success or failure, and a struct that bundles the server,
 * local file, remote target and request of one upload.
 */
using System;
using System.Net;

using evdaro.Shared.General;

namespace evdaro.NetworkCommunication.Ftp
{
    public delegate void FtpUploadSuccessEventHandler(FtpSettings ftpServer, string localFile, Uri remoteUri);
    public delegate void FtpUploaddExceptionEventHandler(FtpSettings ftpServer, string localFile, Uri remoteUri, Exception ex);

    /// <summary>
    /// Being a struct, assignment copies its fields, but both copies refer to the same
    /// FtpWebRequest.
    /// </summary>
    public struct FtpInformation
    {
        public FtpSettings ftpServer;
        public Uri remoteUri;

        public string localFile;
        public FtpWebRequest ftpRequest;
    }
}
