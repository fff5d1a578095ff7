using System;
using System.Linq;
using Word = Microsoft.Office.Interop.Word;

namespace ECOPES.Engine.WordReporting.FieldComponent
{
    public static class CompareModel
    {
        /// <summary>
        /// Word evaluates the COMPARE field to "1" or "0"; the result becomes the lock state of the
        /// next content control, which GroupContentControlModel reads as its condition.
        /// </summary>
        public static void InformContentControl(this Word.Field field)
        {
            field.Update();
            bool isTrue = field.Result.Text == "1";

            Word.Range rest = field.Result;
            rest.End = rest.StoryLength;
            Word.ContentControl contentControl = rest.ContentControls.Cast<Word.ContentControl>().FirstOrDefault()
                ?? throw new NotSupportedException("Content control is not found after Compare field!");
            contentControl.LockContentControl = isTrue;

            field.Delete();
        }
    }
}
