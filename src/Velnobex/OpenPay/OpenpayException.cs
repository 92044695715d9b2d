/*
 * Defines an exception that carries a numeric error code beside its message; CreateToken throws it
 * on failure.
 */
using System;

namespace Velnobex.OpenPay
{
    public class OpenpayException : Exception
    {
        public int ErrorCode { get; }

        public OpenpayException(int errorCode, string description) : base(description)
        {
            ErrorCode = errorCode;
        }
    }
}
