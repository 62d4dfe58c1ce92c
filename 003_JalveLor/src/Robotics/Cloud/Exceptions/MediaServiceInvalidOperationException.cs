using System;

namespace JalveLor.Robotics.Cloud.Exceptions;

/// <summary>
/// Displays an exception that will be thrown whenever a certain operation is not possible while interacting with the media service proofs unsuccessful.
/// </summary>
public class MediaServiceInvalidOperationException(string? message = null, Exception? innerException = null)
	: Exception(message, innerException);
