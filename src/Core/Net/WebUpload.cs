/*
 * Builds an immutable upload record, either from an XML "upload" element or directly from values.
 * Parse reads the state and id attributes first, then reads FTP details only when the state is
 * WaitingForFile, then collects child channels until the closing tag. The copy constructor keeps
 * everything except the state.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace Fenrinix.Core.Net {
	public class WebUpload {
		public readonly string ID;
		public readonly string Path1;
		public readonly string Path2;
		public readonly FtpInfo FtpInfo;
		public readonly WebUploadState State;
		public readonly WebChannel[] Channels;

		public static WebUpload Parse(XmlReader reader) {
			// Returns null when the reader is not on an "upload" start element, so callers must
			// check the result.
			if (reader.NodeType != XmlNodeType.Element || !reader.Name.Equals("upload")) return null;
			// The parse ignores case, so "waitingforfile" matches. It throws if the attribute is
			// missing or names no member.
			WebUploadState state = (WebUploadState) Enum.Parse(typeof(WebUploadState), reader.GetAttribute("state"), true);
			List<WebChannel> channelList = new List<WebChannel>();
			string id = reader.GetAttribute("id");
			FtpInfo ftpInfo = null;
			string ftpPath1 = null;
			string ftpPath2 = null;
			// In any other state, FtpInfo, Path1 and Path2 stay null.
			if (state == WebUploadState.WaitingForFile) {
				ftpInfo = new FtpInfo(reader.GetAttribute("ftpHost"), "", reader.GetAttribute("ftpUser"), reader.GetAttribute("ftpPass"));
				ftpPath1 = reader.GetAttribute("ftpPath1");
				ftpPath2 = reader.GetAttribute("ftpPath2");
			}
			// A self-closing <upload/> has no end tag, so reading on would consume the following
			// siblings.
			if (!reader.IsEmptyElement) {
				// Reads until the "upload" end tag or the end of input. Nodes for which
				// WebChannel.Parse returns null are skipped.
				while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("upload"))) {
					WebChannel channel = WebChannel.Parse(reader);
					if (channel != null) channelList.Add(channel);
				}
			}
			return new WebUpload(id, state, ftpPath1, ftpPath2, ftpInfo, channelList.ToArray());
		}
		
		public WebUpload(string id, WebUploadState state) : this(id, state, null, null, null, new WebChannel[0]) {}
		public WebUpload(string id, WebUploadState state, string path1, string path2, FtpInfo ftpInfo, WebChannel[] channels) {
			this.ID = id;
			this.State = state;
			this.Path1 = path1;
			this.Path2 = path2;
			this.FtpInfo = ftpInfo;
			this.Channels = channels;
		}
		/// <summary>
		/// Shares the same Channels array instance with baseUpload rather than copying it.
		/// </summary>
		public WebUpload(WebUpload baseUpload, WebUploadState state) : this(baseUpload.ID, state, baseUpload.Path1, baseUpload.Path2, baseUpload.FtpInfo, baseUpload.Channels) {}
	}
}
