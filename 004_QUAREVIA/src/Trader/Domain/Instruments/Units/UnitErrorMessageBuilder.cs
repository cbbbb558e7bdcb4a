/*
 * Collects problems found while loading a units file and builds one localized error message. The
 * header names the file, and an empty commodity name is appended once, right away. Symbols with
 * invalid rates, duplicate symbols and invalid names are gathered in sets. They are rendered only
 * when ErrorMessage is read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QUAREVIA.Trader.Domain.Instruments.Resources;

namespace QUAREVIA.Trader.Domain.Instruments.Units
{
  internal sealed class UnitErrorMessageBuilder
  {
    private readonly StringBuilder _stringBuilder;
    private bool _commodityNameWasEmpty;
    private readonly HashSet<string> _duplicatesSymbols = new HashSet<string>();
    private readonly HashSet<string> _symbolsWithInvalidRate = new HashSet<string>();
    private readonly HashSet<string> _invalidSymbolNames = new HashSet<string>();

    public UnitErrorMessageBuilder(string fileName)
    {
      // The header is the formatted resource text with the file name, followed by a line break.
      _stringBuilder = new StringBuilder(String.Format(ResourceUtility.CommonResourceManager.GetString("UnitsLoadedHasIncorectFormat.Error.Message"), fileName));
      _stringBuilder.AppendLine();
    }

    public string ErrorMessage
    {
      get
      {
        return createErrorMessage();
      }
    }

    public void CommodityNameIsEmpty()
    {
      // The empty-name message is appended at most once, however often this is called.
      if (_commodityNameWasEmpty) 
        return;

      _stringBuilder.Append(ResourceUtility.CommonResourceManager.GetString("CommodityNameWasEmpty.Error.Message"));
      _stringBuilder.AppendLine();
      _commodityNameWasEmpty = true;
    }

    public void InvalidUnitRate(string symbolName)
    {
      // A symbol reported twice with an invalid rate is also recorded as a duplicate symbol.
      if (_symbolsWithInvalidRate.Contains(symbolName))
      {
        DuplicateSymbol(symbolName);
      }
      _symbolsWithInvalidRate.Add(symbolName);
    }

    public void DuplicateSymbol(string symbolName)
    {
      if (_duplicatesSymbols.Contains(symbolName)) 
        return;

      _duplicatesSymbols.Add(symbolName);
    }

    public void CommodityNameIsInvalid(string symbolName)
    {
      if (_invalidSymbolNames.Contains(symbolName)) 
        return;

      _invalidSymbolNames.Add(symbolName);
    }

    private static string convertSymbolNamesToString(IEnumerable<string> symbolNames)
    {
      StringBuilder stringBuilder = new StringBuilder();
      
      foreach (string symbolName in symbolNames)
      {
        // Stops adding names once the text would pass 100 characters. For example, after 95
        // characters a 10-character name is replaced by ", ... ".
        if (stringBuilder.Length + symbolName.Length > 100)
        {
          stringBuilder.Append(", ... ");
          break;
        }
        stringBuilder.Append(symbolName).Append(", ");
      }
      // Drops the last two characters, such as the trailing ", ". This is only called for
      // non-empty sets.
      return stringBuilder.ToString(0, stringBuilder.Length - 2);
    }

    private string createErrorMessage()
    {
      // Works on a copy, so reading ErrorMessage repeatedly never changes _stringBuilder.
      StringBuilder stringBuilder = new StringBuilder(_stringBuilder.ToString());
      if (_symbolsWithInvalidRate.Count > 0)
      {
        stringBuilder.AppendFormat(ResourceUtility.CommonResourceManager.GetString("CommodityHasInvalidUnitRate.Error.Message"), convertSymbolNamesToString(_symbolsWithInvalidRate));
        stringBuilder.AppendLine();
      }
      if (_duplicatesSymbols.Count > 0)
      {
        stringBuilder.AppendFormat(ResourceUtility.CommonResourceManager.GetString("CommodityNameWasDuplicated.Error.Message"), convertSymbolNamesToString(_duplicatesSymbols));
        stringBuilder.AppendLine();
      }
      if (_invalidSymbolNames.Count > 0)
      {
        // This last section adds no line break after it.
        stringBuilder.AppendFormat(ResourceUtility.CommonResourceManager.GetString("CommodityNameWasInvalid.Error.Message"), convertSymbolNamesToString(_invalidSymbolNames));
      }
      return stringBuilder.ToString();
    }
  }
}
