/*
 * Exception carrying a WebServiceExceptionCode, whose name also becomes the message.
 */
using System;

namespace Fenrinix.Core.Net
{
	public class WebServiceException : Exception
	{
		public readonly WebServiceExceptionCode Code;
		public WebServiceException(WebServiceExceptionCode code) : base(code.ToString())
		{
			Code = code;
		}
	}
}
