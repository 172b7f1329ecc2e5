using System;

namespace Xml_report;

/// <summary>
/// A CFDI file that CfdiReader cannot open or load.
/// </summary>
public class ReaderException : Exception
{
    public ReaderException(string message) : base(message)
    {
    }

    public ReaderException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
