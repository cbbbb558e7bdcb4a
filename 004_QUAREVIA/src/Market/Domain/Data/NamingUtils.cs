using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Framework.Core.Utility;
using System.Text.RegularExpressions;

namespace QUAREVIA.Market.Domain.Data
{
  public static class NamingUtils
  {
    #region Public Functions
    
    /// <summary>
    /// Validates specified name.
    /// Function determines, whether the name specified is valid:
    /// it must not be empty and must either match the current valid
    /// name or differ from all existing objects' names.
    /// </summary>
    
    public static bool ValidateName(ref string proposedName,
      string validName,
      IEnumerable<string> existingNames)
    {
      // The trimmed name is written back to the caller even when validation fails.
      proposedName = StringUtil.Trim(proposedName);
      if (string.IsNullOrEmpty(proposedName))
      {
        return false;
      }
      
      validName = StringUtil.Trim(validName);
      // Matching the current name, ignoring case, is accepted so an object can keep its own name.
      if (!string.IsNullOrEmpty(validName) && 0 == String.Compare(validName, proposedName, StringComparison.InvariantCultureIgnoreCase))
      {
        return true;
      }
      
      string nameToFind = proposedName;      
      return !CollectionsUtil.Exists(existingNames, delegate(string watchListName) { 
        return 0 == String.Compare(watchListName, nameToFind, StringComparison.InvariantCultureIgnoreCase); 
      });
    }

    /// <summary>
    /// Generates a new name based on the default name that differs from existing names.
    /// </summary>
    public static string GenerateNewName(string defaultName, IEnumerable<string> existingNames)
    {
      // Adding numeric suffix to the tool name...
      Regex nameRegex = new Regex(defaultName + @" (?<Number>\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

      // An exact default name counts as 0. A name containing the default name, a space and digits
      // counts as those digits, e.g. "Chart 3" gives 3.
      List<uint> existingNumbers = new List<uint>();
      foreach (string existingName in existingNames)
      {
        if (existingName == defaultName)
        {
          existingNumbers.Add(0);
          continue;
        }

        Match nameRegexMatch = nameRegex.Match(existingName);
        if (nameRegexMatch.Success)
        {
            Group numberGroup = nameRegexMatch.Groups[@numberExpressionGroup];
          uint parsedNumber;
          // Digit runs beyond the uint range fail to parse and are ignored.
          if (uint.TryParse(numberGroup.Value, out parsedNumber))
          {
            existingNumbers.Add(parsedNumber);
          }
        }
      }
      // With no related names the bare default name is returned.
      if (existingNumbers.Count == 0)
      {
        return defaultName;
      }

      // Looking for the first free number
      for (uint num = 0; num <= uint.MaxValue; ++num)
      {
        // The first unused number wins, and 0 means the bare name. Example: existing numbers {0,
        // 1, 3} yield "Chart 2".
        if (!existingNumbers.Contains(num))
        {
          if (0 != num)
          {
              return string.Format("{0} {1}", defaultName, num);        
          }
          else
          {
             return defaultName;
          }
        }
      }

      // No more numbers
      QUAREVIAUtils.Verify(false, "[NamingUtils.GenerateNewName] Could not generate new name.");
      return string.Empty;
    }
    #endregion
    
    #region Private constants
    private const string numberExpressionGroup = "Number";
    #endregion
  }
}
