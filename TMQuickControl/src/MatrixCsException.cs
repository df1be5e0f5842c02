/*
 * Defines an application exception that keeps its message in a private field returned by
 * DumpErrMeg; the base exception is built without that message.
 */
using System;

namespace TMQuickControl
{
    //---- Custom exceptions ----
    public class MatrixCsException : ApplicationException
    {
        private string ErrorMessage;
        public MatrixCsException()
        {
        }
        public MatrixCsException(string err_meg)
        {
            ErrorMessage = err_meg;
        }
        public string DumpErrMeg()
        {
            return ErrorMessage;
        }
    } //MatrixCsException
}
