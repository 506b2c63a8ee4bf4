using System;

namespace NeoConnection
{
	class AcquireProduct
	{
		/// <summary>
		/// Gets the Neo product name
		/// </summary>
		public string Name
		{
			// Fixed name; unlike the versions below it has no setter.
			get { return "acQuire 4"; }
		}
		/// <summary>
		/// Defaults to 5.1.1 and AcquireVersion to 4.6.3; both can be overwritten at runtime, so
		/// readers should not assume these literals.
		/// </summary>
		private Version gimSuiteVersion = new Version("5.1.1");

		/// <summary>
		/// Gets the Neo product version
		/// </summary>
		/// <remarks>See <see cref="Version"/></remarks>
		public Version Version
		{
			get
			{
				return gimSuiteVersion;
			}
			set
			{
				gimSuiteVersion = value;
			}
		}

		private string acquireVersion = "4.6.3";

		/// <summary>
		/// Gets the Neo product version
		/// </summary>
		/// <remarks>See <see cref="Version"/></remarks>
		public string AcquireVersion
		{
			get
			{
				return acquireVersion;
			}
			set
			{
				acquireVersion = value;
			}
		}

		/// <summary>
		/// Gets the Neo product logo
		/// </summary>
		/// <remarks>See <see cref="Logo"/></remarks>
		public object Logo
		{
			// Always null; callers must handle the absence of a logo.
			get { return null; }
		}
	}
}
