/*
 * Bridges native callers to managed services. The msclr.interop types hold unmanaged buffers
 * during marshalling and free them on Dispose. The Neo class wraps one NeoAccess and turns each
 * sbyte* argument into a string with new String before forwarding the call. Strings go back to
 * native code through Module1.UnManagedString into a caller-supplied sbyte*, and bool results
 * cross as one-byte values. Some methods catch every exception and return false or do nothing; the
 * rest let NeoAccess exceptions reach the caller. The constructor must succeed first, since every
 * instance method reads m_neo.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Acquire.Library.Automation;
using Acquire.Library.Mail;
using NeoConnection;

namespace msclr.interop {
    using System;


    internal class context_node_base
    {
        public static bool _Needs_Context = true;
    }


    internal class marshal_context : IDisposable
    {
        /// <summary>
        /// Objects to release when the context is disposed. Entries that are not IDisposable are
        /// skipped.
        /// </summary>
        internal readonly System.Collections.Generic.LinkedList<object> _clean_up_list = new System.Collections.Generic.LinkedList<object>();

        public marshal_context()
        {
        }

        /// <summary>
        /// Disposes entries from first to last. The list is not emptied afterwards, so a second
        /// Dispose reaches the same entries again. An exception from one entry stops the entries
        /// after it.
        /// </summary>
        void CleanUpList()
        {
            IDisposable _disposable;
            System.Collections.Generic.LinkedList<object>.Enumerator x = _clean_up_list.GetEnumerator();
            if (x.MoveNext()) {
                do {
                    _disposable = x.Current as IDisposable;
                    if ((_disposable != null)) {
                        _disposable.Dispose();
                    }
                }
                while (x.MoveNext());
            }
        }

        /// <summary>
        /// Only the disposing path releases anything.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing) {
                CleanUpList();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public class ContextMarker
        {

        }
    }

    /// <summary>
    /// Wraps a native char buffer whose release goes through Module1.NativeDeleteArray on both the
    /// dispose and the finalize paths.
    /// </summary>
    internal class NativeBuffer : msclr.interop.context_node_base, System.IDisposable
    {
        private unsafe sbyte* _ptr;

        unsafe void ReleasePointer()
        {
            Module1.NativeDeleteArray(_ptr);
        }

        unsafe void FinalizePointer()
        {
            Module1.NativeDeleteArray(_ptr);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual unsafe void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // Both branches hand the same pointer to Module1.NativeDeleteArray, so a second Dispose
            // call passes the same pointer to it again.
            if (disposing) {
                Module1.NativeDeleteArray(_ptr);
            }
            else {
                FinalizePointer();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class UnicodeStringHolder : msclr.interop.context_node_base, System.IDisposable
    {
        private System.IntPtr _ip;

        /// <summary>
        /// StringToHGlobalUni copies the string into unmanaged memory as UTF-16 with a terminating
        /// null, and the address is written into *_to_object. That pointer is usable only until the
        /// holder is disposed. A null string yields IntPtr.Zero, which FreeHandle skips.
        /// </summary>
        public unsafe UnicodeStringHolder(char** _to_object, string _from_object)
        {
            System.IntPtr t = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(_from_object);
            _ip = t;
            *_to_object = ((char*)(_ip.ToPointer()));
        }

        void DestroyHolder()
        {
            FreeHandle();
        }

        void FreeHandle()
        {
            if ((_ip != System.IntPtr.Zero)) {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(_ip);
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing) {
                FreeHandle();
            }
            else {
                FreeHandle();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

internal partial class Neo
{
	public bool IsValid;

	private NeoAccess m_neo;

	private string m_BulkInsertTableName;

	private System.Data.DataTable m_BulkInsertData;

	/// <summary>
	/// new String reads each pointer up to its first zero byte and decodes it with the system's
	/// default code page; a null pointer gives an empty string. IsValid is set only after NeoAccess
	/// is built, so if that constructor throws, no object is returned.
	/// </summary>
	public unsafe Neo(sbyte* gimSuiteVersion, sbyte* version)
	{
		this.m_neo = new NeoConnection.NeoAccess(new String(gimSuiteVersion), new String(version));
		this.IsValid = true;
	}

	public void CloseSession()
	{
		this.m_neo.CloseSession();
	}
	public void SetSilent([MarshalAs(UnmanagedType.U1)] bool isSilent)
	{
		this.m_neo.IsSilent = isSilent;
	}

	/// <summary>
	/// Static: it sets NeoAccess.CommandTimeout on the type, which affects all NeoAccess users and
	/// not just this wrapper.
	/// </summary>
	public static void SetCommandTimeout(int timeout)
	{
		NeoAccess.CommandTimeout = timeout;
	}

	/// <summary>
	/// Any exception from NeoAccess.Connect becomes false, so a native caller cannot tell a refused
	/// connection from a thrown error.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool Connect(string dataStoreName, [MarshalAs(UnmanagedType.U1)] bool isTrusted, string userName, string password, string server, string database)
	{
		bool result;
		try
		{
			result = this.m_neo.Connect(dataStoreName, isTrusted, userName, password, server, database);
		}
		catch (Exception)
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Exceptions are swallowed. The call returns normally whether or not the log entry was
	/// written.
	/// </summary>
	public unsafe void InsertCachingLog(int logType, sbyte* message, sbyte* details, int id)
	{
		try
		{
			this.m_neo.InsertCachingLog(logType, new String(message), new String(details),id);
		}
		catch (Exception)
		{
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool DeleteJob(int id)
	{
		bool result;
		try
		{
			IJob job = this.m_neo.GetJob(id);
			if (job != null)
			{
				result = this.m_neo.DeleteJob(job);
			}
			else
			{
				result = false;
			}
		}
		catch (Exception)
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Unlike the catching wrappers, this one lets exceptions from NeoAccess propagate to the
	/// native caller, as do AddTaskLog and SendEmail.
	/// </summary>
	public void DeleteQueuedRun(int jobId)
	{
		this.m_neo.DeleteQueuedRun(jobId);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool AddTaskLog(int taskid, int jobid, sbyte* key, sbyte* logmsg, int taskStatus)
	{
		return this.m_neo.AddTaskLog(taskid, jobid, new String(key), new String(logmsg), taskStatus);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool SendEmail(CNeoMailTemplate* email)
	{
		// The native template is converted first, with true passed to GetMailModel, and only its
		// MailModel is sent.
		MailTemplateModel mailTemplate = Module1.GetMailModel(email, true);
		return this.m_neo.SendEmail(mailTemplate.MailModel);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool DeleteMailTemplate(int id)
	{
		bool result;
		try
		{
			result = this.m_neo.DeleteMailTemplate(id);
		}
		catch (Exception)
		{
			result = false;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool AddDataStoretoConfigDatabase(sbyte* userName, sbyte* name, sbyte* description, sbyte* connection)
	{
		bool result;
		try
		{
			result = this.m_neo.AddDataStoretoConfigDatabase(new String(userName), new String(name), new String(description), new String(connection));
		}
		catch (Exception)
		{
			result = false;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool SetIntegrationKey(sbyte* integrationType, sbyte* keyValue)
	{
		bool result;
		try
		{
			result = this.m_neo.SetIntegrationKey(new String(integrationType), new String(keyValue));
		}
		catch (Exception)
		{
			result = false;
		}
		return result;
	}

	public void LoadNewDataFromReflex()
	{
		this.m_neo.LoadNewDataFromReflex();
	}

	public unsafe void SetReflexSectionsAsProcessed(AcqCIntArray* sections)
	{
		// The ints are copied out of the native array before the call, so the native array does
		// not need to outlive it.
		List<int> sectionIds = new List<int>();
		Module1.CopyIntArray(sectionIds, sections);
		this.m_neo.SetReflexSectionsAsProcessed(sectionIds);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool EndBulkImport([MarshalAs(UnmanagedType.U1)] bool commit)
	{
		bool result;
		try
		{
			// commit is passed through unchanged. A thrown exception returns false, the same as a
			// false result from NeoAccess.
			result = this.m_neo.EndBulkImport(commit);
		}
		catch (Exception)
		{
			result = false;
		}
		return result;
	}

	public unsafe void SetBulkImportConnection(sbyte* dataStoreName, [MarshalAs(UnmanagedType.U1)] bool isTrusted, sbyte* userName, sbyte* password, sbyte* server, sbyte* database)
	{
		this.m_neo.SetBulkImportConnection(new String(dataStoreName), isTrusted, new String(userName), new String(password), new String(server), new String(database));
	}

	public unsafe void SetSessionId(sbyte* sessionid)
	{
		this.m_neo.SessionId = new String(sessionid);
	}

	public unsafe void GetSessionId(sbyte** id)
	{
		// Writes a native copy of the session id into *id through Module1.UnManagedString;
		// releasing that copy rests with that helper's contract.
		Module1.UnManagedString(this.m_neo.SessionId, id);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool TestMail(sbyte* servername, sbyte* fromemail, sbyte* username, sbyte* password, int portno, [MarshalAs(UnmanagedType.U1)] bool usessl, sbyte* toaddress)
	{
		return NeoAccess.TestMail(new String(servername), new String(fromemail), new String(username), new String(password), portno, usessl, new String(toaddress));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool LimitAutomationVisibility()
	{
		// Uses an exact, case-sensitive comparison, so "True" or a missing key both give false.
		return ConfigurationManager.AppSettings["LimitAutomationVisibility"] == "true";
	}

	public static unsafe void GetConfigurationConnectionString(sbyte** conn, sbyte* configFilePath)
	{
		Module1.UnManagedString(NeoAccess.GetConfigurationConnection(new String(configFilePath)), conn);
	}

	public static unsafe void SetConfigurationConnectionString(sbyte* conn, sbyte* configFilePath)
	{
		NeoAccess.SetConfigurationConnection(new String(conn), new String(configFilePath));
	}

	/// <summary>
	/// Converts x, y and z in place from the first WKT coordinate system to the second; they are
	/// left as they were when either system cannot be read or the conversion fails.
	/// </summary>
	public static unsafe void ConvertCoordinate(sbyte* fromwkt, sbyte* destwkt, double* x, double* y, double* z)
	{
		try
		{
			var factory = new ProjNet.CoordinateSystems.CoordinateSystemFactory();
			var transformation = new ProjNet.CoordinateSystems.Transformations.CoordinateTransformationFactory().CreateFromCoordinateSystems(
				factory.CreateFromWkt(new String(fromwkt)), factory.CreateFromWkt(new String(destwkt)));
			// The values are copied to locals because Transform takes ref doubles. They are
			// written back only after Transform returns, so any failure leaves x, y and z as they
			// were.
			double tx = *x, ty = *y, tz = *z;
			transformation.MathTransform.Transform(ref tx, ref ty, ref tz);
			*x = tx;
			*y = ty;
			*z = tz;
		}
		catch (Exception)
		{
		}
	}
    /// <summary>
    /// Static: it acts on NeoAccess as a whole, not on this instance's m_neo, as ShutdownBrowser
    /// does.
    /// </summary>
    public static void InitialiseBrowser()
    {
		NeoAccess.InitialiseBrowser();
    }
	public static void ShutdownBrowser()
	{
		NeoAccess.ShutdownBrowser();
	}

	/// <summary>
	/// The licence methods from here on forward straight to m_neo without catching, so their
	/// exceptions reach the native caller.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool LoginToLicenseServer([MarshalAs(UnmanagedType.U1)] bool storedOnly, [MarshalAs(UnmanagedType.U1)] bool ignoreStored)
	{
		return m_neo.LoginToLicenseServer(storedOnly, ignoreStored);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool ReleaseLicence(sbyte* licenceId)
	{
		return m_neo.ReleaseLicence(new string(licenceId));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool ReleaseCheckedOutLicence()
	{
		return m_neo.ReleaseCheckedOutLicence();
	}

	public void DropAuthorisation()
	{		
		m_neo.DropAuthorisation();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool InstallLicence(sbyte* licencedata)
	{
		return m_neo.InstallLicence(new string(licencedata));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool IsLicenceValid(sbyte* licenceId)
	{
		return m_neo.IsLicenceValid(new string(licenceId));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool IsCheckedOut(sbyte* licenceId)
	{
		return m_neo.IsCheckedOut(new string(licenceId));
	}

	public unsafe void SetLicenceLogin(sbyte* user, sbyte* password)
	{
		m_neo.SetLicenceLogin(new string(user), new string(password));
	}

	public void RefreshLicence()
	{
		m_neo.RefreshLicence();
	}

    public unsafe int RemainingTime(sbyte* licenceId)
	{
		return m_neo.RemainingTime(new string(licenceId));
	}
}
