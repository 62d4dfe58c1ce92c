using System;

namespace JalveLor.Robotics.Cloud.Exceptions;

/// <summary>
/// Displays an exception that will be thrown whenever the interaction with the media service proofs unsuccessful.
/// </summary>
public class MediaServiceException(string? message = null, Exception? innerException = null) 
	: Exception(message, innerException);
