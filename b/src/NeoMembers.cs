/*
 * Forwards native calls to the NeoAccess instance in m_neo, turning each incoming sbyte* into a
 * managed string with new String(sbyte*), which reads up to the first zero byte. Bool results are
 * marshalled as a single byte through the U1 return attributes. The error getters only read text
 * that m_neo holds, so they are meaningful only after a call that set it. Encrypt, Decrypt and
 * GetAppSetting are static and call NeoAccess directly, so they need no instance or connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using Acquire.Library.Automation;
using Acquire.Library.Integration;
using Acquire.Library.Mail;
using Acquire.Reflex;
using NeoConnection;

/// <summary>
/// The members the link functions forward to, each mirroring its NeoAccess member. SaveJob,
/// GetJob, the run and caching history members, SaveMailTemplate and InsertBulkData catch an
/// exception and give false, null, -1 or an empty result, and RecordMetric drops it; the others
/// let it through.
/// </summary>
internal partial class Neo
{
	public string GetConnectionError()
	{
		return this.m_neo.ConnectionError;
	}

	/// <summary>
	/// Any exception from m_neo is discarded and becomes -1, so a caller learns only that the save
	/// failed, not why.
	/// </summary>
	public int SaveJob(IJob job)
	{
		int result;
		try
		{
			result = this.m_neo.SaveJob(job);
		}
		catch (Exception)
		{
			result = -1;
		}
		return result;
	}

	public IJob GetJob(int id)
	{
		IJob result;
		try
		{
			result = this.m_neo.GetJob(id);
		}
		catch (Exception)
		{
			result = null;
		}
		return result;
	}

	public List<IJob> GetJobs()
	{
		return this.m_neo.GetJobs();
	}

	/// <summary>
	/// A null result means the load threw, which differs from an empty list meaning no runs were
	/// found.
	/// </summary>
	public IList<JobRun> LoadRunHistory(int jobId, DateTime? from, DateTime? to)
	{
		IList<JobRun> result;
		try
		{
			result = this.m_neo.LoadRunHistory(jobId, from, to);
		}
		catch (Exception)
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// The library call returns nothing, so true only means no exception was thrown. From and to
	/// are passed on unchanged, nulls included.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool DeleteRunHistory(int jobId, DateTime? from, DateTime? to)
	{
		bool result;
		try
		{
			this.m_neo.DeleteRunHistory(jobId, from, to);
			result = true;
		}
		catch (Exception)
		{
			result = false;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool DeleteCachingHistory(DateTime? from, DateTime? to)
	{
		bool result;
		try
		{
			this.m_neo.DeleteCachingHistory(from, to);
			result = true;
		}
		catch (Exception)
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Unlike the history members, this method lets any exception from the conversion or the insert
	/// reach the caller.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool InsertJobRunLog(sbyte* jobName, int jobId, sbyte* details, DateTime? logTime)
	{
		return this.m_neo.InsertJobRunLog(new String(jobName), jobId, new String(details), logTime);
	}

	public IEnumerable<MailTemplateModel> GetMailTemplates()
	{
		return this.m_neo.GetMailTemplates();
	}

	/// <summary>
	/// The template is converted as SendEmail converts it; the saved template's id is returned.
	/// </summary>
	public unsafe int SaveMailTemplate(CNeoMailTemplate* email)
	{
		int result;
		try
		{
			// The conversion sits inside the try, so a template that fails to convert also gives
			// -1.
			result = this.m_neo.SaveMailTemplate(Module1.GetMailModel(email, true));
		}
		catch (Exception)
		{
			result = -1;
		}
		return result;
	}

	public ICachedCompoundGroup GetCachedGroup(int id)
	{
		return this.m_neo.GetCachedGroup(id);
	}

	public IEnumerable<ICachedCompoundGroup> GetCachedGroups()
	{
		return this.m_neo.GetCachedGroups();
	}

	public int SaveCachedCompoundGroup(ICachedCompoundGroup group)
	{
		return this.m_neo.SaveCachedCompoundGroup(group);
	}

	/// <summary>
	/// A group that is not found counts as not deleted.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool DeleteCachedGroup(int id)
	{
		// DeleteCachedGroup takes the group object rather than its id, so the group is looked up
		// first. When the lookup gives null, && skips the delete and the result is false.
		ICachedCompoundGroup group = this.m_neo.GetCachedGroup(id);
		return group != null && this.m_neo.DeleteCachedGroup(group);
	}

	public unsafe string GetIntegrationKey(sbyte* integrationType)
	{
		return this.m_neo.GetIntegrationKey(new String(integrationType));
	}

	public ImportDefinition ReflexImport([MarshalAs(UnmanagedType.U1)] bool loadnew)
	{
		return this.m_neo.ReflexImport(loadnew);
	}

	public ReflexJsonImportSource GetReflexImportDefinition()
	{
		return this.m_neo.GetReflexImportDefinition();
	}

	/// <summary>
	/// The table name and data are kept until the next insert.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool InsertBulkData(sbyte* tableName, List<NeoFieldDefinition> fields, DataTable data)
	{
		bool result;
		try
		{
			// Both fields are set before the insert runs, so they hold this call's values even
			// when the insert throws and false is returned.
			this.m_BulkInsertTableName = new String(tableName);
			this.m_BulkInsertData = data;
			result = this.m_neo.InsertBulkData(this.m_BulkInsertTableName, fields, this.m_BulkInsertData);
		}
		catch (Exception)
		{
			result = false;
		}
		return result;
	}

	public string GetBulkImportError()
	{
		return this.m_neo.BulkInsertError;
	}

	public unsafe void RecordMetric(sbyte* name, Dictionary<string, string> records)
	{
		// A failed metric is dropped silently; the caller gets no result and no exception.
		try
		{
			this.m_neo.RecordMetric(new String(name), records);
		}
		catch (Exception)
		{
		}
	}

	public unsafe string GetServerLocation(sbyte* datastoreName)
	{
		return this.m_neo.GetServerLocation(new String(datastoreName));
	}

	/// <summary>
	/// Despite its name, this returns the string NeoAccess gives back, passed through unchanged.
	/// </summary>
	public unsafe string HasAvailableLicence(sbyte* licenceType)
	{
		return this.m_neo.HasAvailableLicence(new String(licenceType));
	}

	public string GetLicenceError()
	{
		return this.m_neo.GetLicenceError();
	}

	public string GenerateLicenceRequest()
	{
		return this.m_neo.GenerateLicenceRequest();
	}

	public unsafe string RequestLicence(sbyte* licenceType, [MarshalAs(UnmanagedType.U1)] bool consume)
	{
		return this.m_neo.RequestLicence(new String(licenceType), consume);
	}

	public unsafe string GetCheckoutLicence(sbyte* licenceType)
	{
		return this.m_neo.GetCheckoutLicence(new String(licenceType));
	}

	public unsafe string CheckoutLicence(sbyte* licenceType, int days)
	{
		return this.m_neo.CheckoutLicence(new String(licenceType), days);
	}

	public string GetComputerId()
	{
		return this.m_neo.ComputerId;
	}

	public string GetAvailableLicenceType()
	{
		return this.m_neo.AvailableLicenceType;
	}

	public unsafe DateTime? ExpiryTime(sbyte* licenceId)
	{
		return this.m_neo.ExpiryTime(new String(licenceId));
	}

	/// <summary>
	/// Encrypt and Decrypt have no exception handling, so any failure in NeoAccess reaches the
	/// native caller.
	/// </summary>
	public static unsafe string Encrypt(sbyte* txt)
	{
		return NeoAccess.Encrypt(new String(txt));
	}

	public static unsafe string Decrypt(sbyte* txt)
	{
		return NeoAccess.Decrypt(new String(txt));
	}

	public static unsafe sbyte* GetAppSetting(sbyte* settingName)
	{
		// The setting is converted back to a native string by Module1.UnManagedString, so the
		// caller receives a pointer rather than a managed string.
		return Module1.UnManagedString(NeoAccess.GetAppSetting(new String(settingName)));
	}
}
