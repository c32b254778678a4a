// Stand-in for the edtFTPnet FTP client library (EnterpriseDT.Net.Ftp), which no registry here
// serves. It holds only the members that UploadFileDialog calls and hands the FTP work on to
// FluentFTP.

using System;
using System.IO;
using FluentFTP;

namespace EnterpriseDT.Net.Ftp
{
	public delegate void BytesTransferredHandler(object ftpClient, BytesTransferredEventArgs bytesTransferred);

	/// <summary>
	/// Raised as each interval of bytes is sent; the dialog reads nothing from it.
	/// </summary>
	public class BytesTransferredEventArgs : EventArgs
	{
	}

	/// <summary>
	/// An FTP connection: the constructor names the server, User and Password log in, and Put
	/// sends a file in blocks, raising BytesTransferred after each TransferNotifyInterval bytes.
	/// </summary>
	public class FTPClient
	{
		private FtpClient c_client;
		private bool c_deleteonfailure = false;
		private long c_notifyinterval = 4096;

		public event BytesTransferredHandler BytesTransferred;

		public FTPClient(string remoteHost, int controlPort)
		{
			c_client = new FtpClient(remoteHost, controlPort);
		}

		public bool DeleteOnFailure
		{
			get { return c_deleteonfailure; }
			set { c_deleteonfailure = value; }
		}

		public long TransferNotifyInterval
		{
			get { return c_notifyinterval; }
			set { c_notifyinterval = value; }
		}

		public bool Connected
		{
			get { return c_client.IsConnected; }
		}

		public void User(string user)
		{
			c_client.Credentials.UserName = user;
		}

		/// <summary>
		/// The login is sent with the password, so the connection opens here.
		/// </summary>
		public void Password(string password)
		{
			c_client.Credentials.Password = password;
			c_client.Connect();
		}

		public void ChDir(string dir)
		{
			c_client.SetWorkingDirectory(dir);
		}

		public void Put(string localPath, string remoteFile, bool append)
		{
			try
			{
				using (FileStream local = File.OpenRead(localPath))
				{
					Stream remote = append ? c_client.OpenAppend(remoteFile) : c_client.OpenWrite(remoteFile);
					long sent = 0;
					long notified = 0;
					try
					{
						byte[] buffer = new byte[4096];
						int read;
						while ((read = local.Read(buffer, 0, buffer.Length)) > 0)
						{
							remote.Write(buffer, 0, read);
							sent += read;
							// A handler that throws ends the transfer.
							if (BytesTransferred != null && sent - notified >= c_notifyinterval)
							{
								notified = sent;
								BytesTransferred(this, new BytesTransferredEventArgs());
							}
						}
					}
					finally
					{
						remote.Close();
						c_client.GetReply();
					}
				}
			}
			catch
			{
				if (c_deleteonfailure && c_client.IsConnected && c_client.FileExists(remoteFile))
					c_client.DeleteFile(remoteFile);
				throw;
			}
		}

		public void Delete(string remoteFile)
		{
			c_client.DeleteFile(remoteFile);
		}

		public void Quit()
		{
			if (c_client.IsConnected)
				c_client.Disconnect();
		}
	}
}
