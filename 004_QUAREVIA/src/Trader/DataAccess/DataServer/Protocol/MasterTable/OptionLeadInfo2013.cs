/*
 * Maps one fixed-layout option lead record from raw bytes into typed fields. CastStructure copies
 * StructureSize bytes from the pointer over the whole struct. The properties then turn the expiry
 * into a DateTime and expose the symbol suffix, which SetSymbolSuffix can overwrite.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using QUAREVIA.Trader.Core.MemoryMapping;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
  [DebuggerStepThrough]
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal unsafe struct OptionLeadInfo2013 : IMappableStructure, IMasterTableData
  {
    private readonly int _optionLeadIndex;
    private readonly int _commoditydNumber;
    private readonly ushort _listIndex;
    private readonly ushort _symbolIndex;
    /// <summary>
    /// This field is not readonly because SetSymbolSuffix changes it in place.
    /// </summary>
    private SymbolSuffix _symbolSuffix;
    private readonly short _maxSessions;
    private readonly uint _expDate;
    private readonly uint _underlyingFutureNumber;
    private readonly ushort _userWantsContracts;
    private readonly byte _underlyingFutureType;

    public DateTime ExpDate
    {
      get
      {
        return ATime.GetDateSince1900Utc(_expDate);
      }
    }

    public string SymbolSuffix
    {
      get
      {
        return _symbolSuffix.Value;
      }
    }

    internal void SetSymbolSuffix(string value)
    {
      _symbolSuffix.Value = value;
    }

    #region IMappableStructure Members

    public int StructureSize
    {
      get
      {
        return sizeof(OptionLeadInfo2013);
      }
    }

    public void CastStructure(byte* pointer)
    {
      // Overwrites every field at once. The pointer must address at least StructureSize bytes.
      this = *(OptionLeadInfo2013*)pointer;
    }

    #endregion

    #region IMasterTableData Members

    public void AcceptMasterTableDataVisitor(IMasterTableDataVisitor visitor)
    {
    }

    #endregion

  }
}
