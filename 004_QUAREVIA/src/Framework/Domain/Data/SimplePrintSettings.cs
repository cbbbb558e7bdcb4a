namespace QUAREVIA.Framework.Domain.Data
{
  using System;
  using System.Drawing.Printing;

  /// <summary>
  /// Simple container to store certain printer settings. Is conditionally thread-safe.
  /// </summary>
  public sealed class SimplePrintSettings
  {
    public const int DMORIENT_PORTRAIT = 1;
    public const int DMORIENT_LANDSCAPE = 2;

    public const int DMCOLOR_MONOCHROME = 1;
    public const int DMCOLOR_COLOR = 2;

    public const string DEFAULT_DEVICE_NAME = "";
    /// <summary>
    /// GetPageSettings treats these zero defaults as unknown values: orientation 0 becomes
    /// landscape and color 0 becomes monochrome.
    /// </summary>
    public const int DEFAULT_ORIENTATION = 0;
    public const int DEFAULT_PAPER_SIZE = 0;
    public const int DEFAULT_COPIES = 0;
    public const int DEFAULT_PRINT_QUALITY = 0;
    public const int DEFAULT_COLOR = 0;
    public const bool DEFAULT_PAGE_SETTINGS_COLOR = false;
    public const bool DEFAULT_PAGE_SETTINGS_LANDSCAPE = true;

    #region Constructors -----------------------------------

    /// <summary>
    /// Creates instance with default values.
    /// </summary>
    public SimplePrintSettings()
    {

    }

    /// <summary>
    /// Creates instance with the specified values.
    /// </summary>
    /// <param name="deviceName">Name of the printing device.</param>
    /// <param name="orientation">Alignment of the image on the print page.</param>
    /// <param name="paperSize">
    /// Size and kind of paper on which to print.
    /// For acceptable values see <see cref="QUAREVIA.BreezeTrader.Server.Services.ToolbarServices.PrintServices.GetPrintPaperKinds"/> method.
    /// </param>
    /// <param name="copies">Number of copies of the page to print.</param>
    /// <param name="printQuality">System of producing printed images.</param>
    /// <param name="color">Describes if the printed page will be in color.</param>
    public SimplePrintSettings(
                  string deviceName,
                  int orientation,
                  int paperSize,
                  int copies,
                  int printQuality,
                  int color)
    {
      _deviceName = deviceName;
      _orientation = orientation;
      _paperSize = paperSize;
      _copies = copies;
      _printQuality = printQuality;
      _color = color;
    }

    #endregion Constructors --------------------------------


    #region Properties -------------------------------------------------------------------------

    /// <summary>
    /// Determines whether region of a chart will be printed or the whole chart.
    /// </summary>
    public bool Selection
    {
      get { return _selection; }
      set { _selection = value; }
    }

    /// <summary>
    /// Gets or sets device name.
    /// </summary>
    public String DeviceName
    {
      get { return _deviceName; }
      set { _deviceName = value; }
    }

    /// <summary>
    /// Gets or sets orientation of the chart to print.
    /// </summary>
    public int Orientation
    {
      get { return _orientation; }
      set { _orientation = value; }
    }

    /// <summary>
    /// Gets or sets paper size of the chart.
    /// </summary>
    public int PaperSize
    {
      get { return _paperSize; }
      set { _paperSize = value; }
    }

    /// <summary>
    /// Gets or sets number of copies of the chart to be printed.
    /// </summary>
    public int Copies
    {
      get { return _copies; }
      set { _copies = value; }
    }

    /// <summary>
    /// Gets or sets print quality of the chart.
    /// </summary>
    public int PrintQuality
    {
      get { return _printQuality; }
      set { _printQuality = value; }
    }

    /// <summary>
    /// Gets or sets color parameters of the chart.
    /// </summary>
    public int Color
    {
      get { return _color; }
      set { _color = value; }
    }

    #endregion Properties --------------------------------------------------------------------------

    /// <summary>
    /// Reads the settings of a new PageSettings instance. Print quality is stored as the horizontal
    /// resolution X, which is the value GetPageSettings later matches against.
    /// </summary>
    public static SimplePrintSettings GetDefaultPrintSettings()
    {
      var pageSettings = new PageSettings();

      return new SimplePrintSettings(
        pageSettings.PrinterSettings.PrinterName,
        pageSettings.Landscape ? SimplePrintSettings.DMORIENT_LANDSCAPE : SimplePrintSettings.DMORIENT_PORTRAIT,
        pageSettings.PaperSize.RawKind,
        pageSettings.PrinterSettings.Copies,
        pageSettings.PrinterResolution.X,
        pageSettings.Color ? SimplePrintSettings.DMCOLOR_COLOR : SimplePrintSettings.DMCOLOR_MONOCHROME);
    }

    /// <summary>
    /// Creates page settings instance from the simple settings.
    /// </summary>
    /// <returns>Page settings.</returns>
    public PageSettings GetPageSettings()
    {
      var pageSettings = new PageSettings();

      // A new PrinterSettings starts on the current printer. Its name is kept so the code can fall
      // back to it when the stored device name is not valid.
      var printerSettings = new System.Drawing.Printing.PrinterSettings();
      pageSettings.PrinterSettings = printerSettings;

      string currentPrinterName = printerSettings.PrinterName;
      printerSettings.PrinterName = this._deviceName;

      if (!printerSettings.IsValid)
      {
        //Something wrong with specified printer, use the "current" printer name
        printerSettings.PrinterName = currentPrinterName;
      }

      // Set the number of copies.
      if (printerSettings.MaximumCopies >= this._copies)
      {
        // The cast to short drops the high bits of very large values. A count above MaximumCopies
        // is replaced by 1 instead of being capped; for example, a maximum of 99 and a request for
        // 150 gives 1.
        printerSettings.Copies = (short)this._copies;
      }
      else
      {
        printerSettings.Copies = (short)1;
      }

      // Check and set the page color.
      switch (this._color)
      {
        case DMCOLOR_COLOR:
          pageSettings.Color = true;
          break;
        case DMCOLOR_MONOCHROME:
          pageSettings.Color = false;
          break;
        // Any color value other than the two DMCOLOR constants prints in monochrome.
        default:
          pageSettings.Color = false;
          break;
      }

      // Check and set the resolution setting.
      foreach (PrinterResolution reso in printerSettings.PrinterResolutions)
      {
        // Only the X resolution is matched, and the first match wins. If nothing matches, the
        // printer's default resolution stays in place.
        if (reso.X == this._printQuality)
        {
          pageSettings.PrinterResolution = reso;
          break;
        }
      }

      // Check and set page orientation.
      switch (this._orientation)
      {
        case SimplePrintSettings.DMORIENT_PORTRAIT:
          pageSettings.Landscape = false;
          break;
        case SimplePrintSettings.DMORIENT_LANDSCAPE:
          pageSettings.Landscape = true;
          break;
        // Any orientation value other than the two DMORIENT constants prints in landscape.
        default:
          pageSettings.Landscape = true;
          break;
      }

      // Only values defined in PaperKind are looked up. If the value is not defined, or the
      // printer does not offer that size, the page keeps its default paper size.
      if (Enum.IsDefined(typeof(PaperKind), this._paperSize))
      {
        // find the PaperSize
        PaperSize paperSize = null;

        foreach (PaperSize size in printerSettings.PaperSizes)
        {
          if (size.RawKind == this._paperSize)
          {
            paperSize = size;
            break;
          }
        }

        // Set the page paper size.
        if (paperSize != null)
        {
          pageSettings.PaperSize = paperSize;
        }
      }

      return pageSettings;
    }

    #region Fields

    private string _deviceName = "";
    private int _orientation;
    private int _paperSize;
    private int _copies;
    private int _printQuality;
    private int _color;
    /// <summary>
    /// Neither constructor sets Selection, and GetPageSettings does not use it.
    /// </summary>
    private bool _selection;

    #endregion
  }
}
