/*
 * Describes a status pop-up: a code whose first letter picks the status icon, an extra message,
 * and an affirm command with an optional cancel command.
 */
using ECOPES.Record.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;

namespace ECOPES.Record._ViewModel
{
  public class PopUpRecord
  {
    public string code { get; }
    public string additional { get; }
    public ICommand affirmCommand { get; }
    public ICommand cancelCommand { get; }

    /// <summary>
    /// The first character of code must be M, W, E or F; a code starting with E maps to
    /// /Asset/Image/Status/Error.png, and any other letter throws KeyNotFoundException.
    /// </summary>
    public string imagePath => ("/Asset/Image/Status/" + CODE_MAP[code[0]] + ".png");
    private static readonly Dictionary<char, string> CODE_MAP = new Dictionary<char, string>(4)
    {
      ['M'] = "Success",
      ['W'] = "Warning",
      ['E'] = "Error",
      ['F'] = "Fatal",
    };

    public PopUpRecord((string, string) status, Action<object> firstAction, Action<object> secondAction = null)
    {
      code = status.Item1;
      additional = status.Item2;

      affirmCommand = new RelayCommand(firstAction);
      // Without a second action cancelCommand stays null.
      cancelCommand = secondAction == null ? null : new RelayCommand(secondAction);
    } 
  }
}
