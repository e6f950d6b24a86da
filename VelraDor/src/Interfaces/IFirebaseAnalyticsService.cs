using System;
using System.Collections.Generic;

namespace VelraDor.Interfaces
{
	/// <summary>
	/// Firebase analytics service.
	/// </summary>
	public interface IFirebaseAnalyticsService
	{
		/// <summary>
		/// Logs the event.
		/// </summary>
		/// <param name="eventId">Event identifier.</param>
		void LogEvent(string eventId);

		/// <summary>
		/// Logs the event.
		/// </summary>
		/// <param name="eventId">Event identifier.</param>
		/// <param name="parameters">Parameters.</param>
		void LogEvent(string eventId, IDictionary<string, string> parameters);

		/// <summary>
		/// Logs the exception.
		/// </summary>
		/// <param name="ex">Ex.</param>
		/// <param name="parameters">Parameters.</param>
		void LogException(Exception ex, IDictionary<string, string> parameters);

		/// <summary>
		/// Logs the error.
		/// </summary>
		/// <param name="category">Category.</param>
		/// <param name="parameters">Parameters.</param>
		void LogError(string category, IDictionary<string, string> parameters);
	}
}
