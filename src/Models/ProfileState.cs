/*
 * Snapshots the window layout of the main page and each open scanner into one JSON string.
 * GetState reads every application window, copies position, size and grid row heights into the
 * scanners' own ScannerInfo objects and collects those, then serializes the whole state.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using UAClient.Pages;

namespace UAClient.Models;

public class ProfileState
{
    #region Constructors
    public ProfileState()
    {

    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Gets the current state of many things, left-top-height-width, options
    /// </summary>
    /// <returns></returns>
    public static string GetState()
    {
        try
        {
            ProfileState p = new ProfileState();
            // Reading Application.Current.Windows and window geometry needs the UI thread, so
            // GetState must be called there.
            foreach (Window w in Application.Current.Windows)
            {

                if (w is MainPage)
                {
                    p.Top = w.Top;
                    p.Height = w.Height;
                    p.Width = w.Width;
                    p.Left = w.Left;
                }
                else if (w is Scanner scannerWindow)
                {
                    // The live ScannerInfo is updated in place and then serialized, so the scanner
                    // keeps the saved geometry too; its JsonIgnore collections stay out of the
                    // output.
                    var scanner = scannerWindow.scannerControl.ScannerInfo;

                    if (scanner != null)
                    {
                        scanner.Top = w.Top;
                        scanner.Height = w.Height;
                        scanner.Width = w.Width;
                        scanner.Left = w.Left;
                        scanner.TopRowHeight = scannerWindow.scannerControl.topgridHolder.Height.Value;
                        scanner.BottomRowHeight = scannerWindow.scannerControl.bottomGridHolder.Height.Value;
                        p.Scanners.Add(scanner);
                    }
                }
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(p);
        }
        catch (Exception ex)
        {
            throw;
        }
    }
    #endregion

    public double Left { get; set; }
    public double Top { get; set; }
    public Double Height { get; set; }
    public Double Width { get; set; }
    public Boolean isModified { get; set; }

    public List<ScannerInfo> Scanners = new List<ScannerInfo>();


}
