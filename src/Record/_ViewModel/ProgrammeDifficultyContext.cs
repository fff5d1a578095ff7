/*
 * Holds one programme difficulty row: its text and solution, a temporaryId used to find the row
 * again in memory, and a sequence whose changes are announced so the shown numbering updates.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ECOPES.Record._ViewModel
{
  public class ProgrammeDifficultyContext : INotifyPropertyChanged
  {
    public string difficulty { get; set; } = "";
    public string solution { get; set; } = "";
    public int temporaryId { get; set; } = int.MinValue;

    private int _sequence;
    public int sequence
    {
      get => _sequence;
      set
      {
        _sequence = value;
        OnPropertyChanged(nameof(sequence));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
