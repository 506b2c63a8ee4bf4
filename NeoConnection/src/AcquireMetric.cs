/*
 * Holds one metric record behind IMetric as plain settable properties, with no logic or checks, so
 * any property may stay unset.
 */
using System;
using Acquire.Library.Tracking;

namespace NeoConnection
{
	public class AcquireMetric : IMetric
	{
		public string Name { get; set; }

		public DateTime? Date { get; set; }

		public MetricType? MetricType { get; set; }

		public string SessionId { get; set; }

		public string User { get; set; }

		public string Datastore { get; set; }

		public string DatastoreName { get; set; }

		public string SecurityDataStore { get; set; }

		public string ServerVersion { get; set; }

		public string PageName { get; set; }

		/// <summary>
		/// Nullable, so an elapsed time that was never set reads as null rather than zero.
		/// </summary>
		public int? TimeElapsed { get; set; }

		public string Payload { get; set; }

		/// <summary>
		/// Defaults to false unless a caller sets it.
		/// </summary>
		public bool IsAcquire { get; set; }

		public string LockingCode { get; set; }

		public string MetaVersion { get; set; }

		public string SoftwareVersion { get; set; }
	}
}
