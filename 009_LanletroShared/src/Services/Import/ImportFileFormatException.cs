using System;

namespace Lanletro.Shared.Services.Import;

/// <summary>
/// Exception for import file format and validation errors
/// </summary>
public sealed class ImportFileFormatException : Exception
{
    /// <summary>
    /// innerException may be null when no underlying error caused the failure.
    /// </summary>
    public ImportFileFormatException(string message, Exception? innerException = null) : base(message, innerException)
    {
    }
}
