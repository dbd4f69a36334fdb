// Plain stand-in for the commercial PDF preflight engine (CallasSoftware.PDFEngine); it is not the
// engine and flattens nothing. Only the types and members this project names are here.
//
// Licence: PTB_LibInit accepts no key, and none is valid. PTB_Preflight runs only while the public
// static switch CLib.Licensed is true. Nothing sets it but a test's or a try's own call: no start,
// setting, environment variable or date. Unlicensed, PTB_Preflight returns PTB_NotLicensed and
// writes nothing. Licensed, it calls back as a run would (each dynamic parameter the profile file
// names, the sequence, progress and save callbacks) and writes the input PDF unchanged to the path
// that the save callback returns.
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace CallasSoftware.PDFEngine
{
    /// <summary>A string the engine hands out; reading it with PTB_StringGetAndRelease frees it.</summary>
    public class TStringID
    {
        internal string text;
    }

    public class TSizeType
    {
        public uint size;
    }

    public class TResultID { }
    public class THitID { }

    public class TDynParamID
    {
        internal string varname;
        internal string value;
    }

    public static class CError
    {
        public enum PTB_EError : uint
        {
            PTB_OK = 0,
            PTB_NotLicensed = 1,
        }

        public static PTB_EError PTB_GetErrorMessage(PTB_EError err, TStringID message)
        {
            message.text = err == PTB_EError.PTB_NotLicensed ? "The PDF engine is not licensed" : "";
            return PTB_EError.PTB_OK;
        }
    }

    public static class CLib
    {
        /// <summary>The licence switch; see the top of this file.</summary>
        public static bool Licensed;

        public static CError.PTB_EError PTB_LibInit(string name, string key, string path, string language)
        {
            return CError.PTB_EError.PTB_NotLicensed;
        }
    }

    public static class CStrings
    {
        public static bool PTB_IsValidStringID(TStringID id) => id != null && id.text != null;

        public static CError.PTB_EError PTB_StringLength(TStringID id, TSizeType size)
        {
            size.size = (uint)id.text.Length + 1;
            return CError.PTB_EError.PTB_OK;
        }

        public static CError.PTB_EError PTB_StringGetAndRelease(TStringID id, StringBuilder buffer, TSizeType size)
        {
            buffer.Append(id.text);
            id.text = null;
            return CError.PTB_EError.PTB_OK;
        }
    }

    public static class CLayers
    {
        public enum PTB_ELayerType { OCG, OCCD }
    }

    public static class CProgress
    {
        public enum PTB_EPreflightPart { preflight, save }
    }

    public static class CPreflight
    {
        public const uint PTB_MAX_END_PAGE = uint.MaxValue;

        public enum PTB_PRCEDataType { varname }
        public enum PTB_ESequenceState { begin, noneResult, infoResult, warningResult, errorResult, successResult, failureResult, end }
        public enum PTB_EFixupState { result_start, result_success, result_fail }
        public enum PTB_PRCERuleCheckSeverity { info, warning, error }
        public enum PTB_EHitCBResult { PTB_EHitCBResult_ignoreAndCont }
        public enum PTB_ESaveAsReason { fixups }
        public enum PTB_ESaveAsReasonPDFX { none }
        public enum PTB_EPDFXVersion { none }
        public enum PTB_ESaveAsReasonPDFA { none }
        public enum PTB_EPDFAVersion { none }
        public enum PTB_ESequenceReason { report, action }

        public delegate void PTB_PRCDynParamCB_Net(TDynParamID idParam, IntPtr userData);
        public delegate void PTB_SequenceCB_Net(string profile, string rule, string fixup, string action, PTB_ESequenceState state, IntPtr userData);
        public delegate void PTB_FixupCB_Net(string fixupName, PTB_EFixupState state, TStringID idReason, IntPtr userData);
        public delegate PTB_EHitCBResult PTB_HitCB_Net(TResultID idResult, string ruleName, THitID idHit, PTB_PRCERuleCheckSeverity ruleSev, uint pageNum, IntPtr userData);
        public delegate bool PTB_PreflightCB_Net(uint max, uint current, CProgress.PTB_EPreflightPart part, TStringID idStr, IntPtr userData);
        public delegate string PTB_SaveCB_Net(TResultID idResult, PTB_ESaveAsReason reason, PTB_ESaveAsReasonPDFX reasonPDFX, PTB_EPDFXVersion versionPDFX,
            PTB_ESaveAsReasonPDFA reasonPDFA, PTB_EPDFAVersion versionPDFA, TStringID idCurrentPath, IntPtr userData);
        public delegate string PTB_SequenceSaveCB_Net(PTB_ESequenceReason reason, TStringID idCurrentPath, IntPtr userData);

        public static CError.PTB_EError PTB_PRCGetDynParamData(TDynParamID idParam, PTB_PRCEDataType type, TStringID data)
        {
            data.text = idParam.varname;
            return CError.PTB_EError.PTB_OK;
        }

        public static CError.PTB_EError PTB_PRCSetDynParamValueString(TDynParamID idParam, string value)
        {
            idParam.value = value;
            return CError.PTB_EError.PTB_OK;
        }

        /// <summary>
        /// The profile file is XML naming its variables: &lt;profile name="..."&gt;&lt;variable
        /// name="..."/&gt;&lt;/profile&gt;.
        /// </summary>
        public static CError.PTB_EError PTB_Preflight(string pdf, string profile, PTB_PRCDynParamCB_Net dynParamCB, IntPtr dynParamData,
            PTB_SequenceCB_Net sequenceCB, IntPtr sequenceData, PTB_FixupCB_Net fixupCB, IntPtr fixupData, PTB_HitCB_Net hitCB, IntPtr hitData,
            PTB_PreflightCB_Net progressCB, IntPtr progressData, PTB_SaveCB_Net saveCB, IntPtr saveData, PTB_SequenceSaveCB_Net sequenceSaveCB,
            IntPtr sequenceSaveData, bool ignoreResult, uint flags, uint firstPage, uint lastPage, TResultID result, IntPtr reserved)
        {
            if (!CLib.Licensed) return CError.PTB_EError.PTB_NotLicensed;

            var profileXml = new XmlDocument();
            profileXml.Load(profile);
            string profileName = profileXml.DocumentElement.GetAttribute("name");
            foreach (XmlElement variable in profileXml.DocumentElement.SelectNodes("variable"))
                dynParamCB(new TDynParamID { varname = variable.GetAttribute("name") }, dynParamData);

            sequenceCB(profileName, "", "", "", PTB_ESequenceState.begin, sequenceData);
            progressCB(2, 1, CProgress.PTB_EPreflightPart.preflight, new TStringID(), progressData);
            string target = saveCB(result, PTB_ESaveAsReason.fixups, PTB_ESaveAsReasonPDFX.none, PTB_EPDFXVersion.none,
                PTB_ESaveAsReasonPDFA.none, PTB_EPDFAVersion.none, new TStringID { text = pdf }, saveData);
            File.Copy(pdf, target, true);
            progressCB(2, 2, CProgress.PTB_EPreflightPart.save, new TStringID(), progressData);
            sequenceCB(profileName, "", "", "", PTB_ESequenceState.successResult, sequenceData);
            sequenceCB(profileName, "", "", "", PTB_ESequenceState.end, sequenceData);
            return CError.PTB_EError.PTB_OK;
        }

        public static CError.PTB_EError PTB_PreflightRelease(TResultID result, IntPtr reserved) => CError.PTB_EError.PTB_OK;
    }
}
