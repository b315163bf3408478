/*
 * Exception that carries a BsErrorCode; its message is the code's enum name, and the code can be
 * read through the public ErrorCode field.
 */
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.ViewModels;
using System;

namespace Lanrafen.Launcher.Libraries
{
    public class BsException : Exception
    {
        public BsErrorCode ErrorCode;
        public BsException(BsErrorCode errorCode) : base(errorCode.ToString())
        {
            ErrorCode = errorCode;
        }
    }
}
