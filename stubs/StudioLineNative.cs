// Stand-in: the native half of StudioLine that the bridge calls: the licence checks (user flags and
// allowed features, which answer no unless granted), the action dispatcher, the database connection
// string, the watermark host's container, the global profile database and the thread counters.
using System.Collections.Generic;

unsafe partial class Module1
{
	internal static int s_nGrantedUserFlags;
	internal static readonly HashSet<SLFeatures.eAllowedFeature> s_grantedFeatures = new();
	internal static readonly List<(string action, string param, int flags)> s_performedActions = new();
	internal static int s_nThreadsCreatingImages, s_nThreadsUploading;
	static sbyte* s_pszConnectionString;
	static CameraICCProfileDB s_CameraICCProfileDB;

	internal static bool bws(int nUserFlag, int nReserved) => (s_nGrantedUserFlags & nUserFlag) != 0;

	internal static bool bwr(SLFeatures.eAllowedFeature eFeature) => s_grantedFeatures.Contains(eFeature);

	internal static void PerformAction(sbyte* szAction, sbyte* szParam, int nFlags)
	{
		s_performedActions.Add((new string(szAction), new string(szParam), nFlags));
	}

	internal static sbyte* GetConnectionString(sbyte* szDBFilePath, sbyte* szSQLDBName)
	{
		delete(s_pszConnectionString);
		s_pszConnectionString = NewString($"Data Source={new string(szDBFilePath)};Initial Catalog={new string(szSQLDBName)}");
		return s_pszConnectionString;
	}

	internal static CContainer* GetContainer(SLWPFWatermarkDlgHost* b) => b->_mpContainer;

	internal static void SetXMLConfig(CContainer* b, char* szXMLConfigStream, sbyte* strXMLDir, bool bDefaultEmpty)
	{
		SysFreeString((uint)b->_mszXMLConfigStream);
		b->_mszXMLConfigStream = szXMLConfigStream != null ? SysAllocString(new string(szXMLConfigStream)) : null;
		Assign(&b->_mstrXMLDir, strXMLDir);
		b->_mbDefaultEmpty = bDefaultEmpty ? 1 : 0;
	}

	internal static void Destruct(GlobalsDB* b) => Destruct(&b->_mstrConnection);

	internal static void DestructCameraICCProfileDB()
	{
		fixed (CameraICCProfileDB* p = &s_CameraICCProfileDB)
		{
			Destruct(p);
		}
	}
}
