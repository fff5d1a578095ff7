using ECOPES.Engine.WordReporting.Utility;
using Microsoft.Office.Interop.Word;

namespace ECOPES.Engine.WordReporting.FieldComponent
{
    public static class NextIfFieldModel
    {
        public static void ChooseContentByIndex(this Field field)
        {
            var (_, arguments) = FieldUtility.ParseSyntax(field);
            int i = 0;
            if (arguments.TryGetValue('c', out string numberText))
            {
                // A missing or unparsable c argument leaves i at 0, which drops the field with no
                // content.
                int.TryParse(numberText, out i);
            }
            if (i == 0)
            {
                field.Delete();
                return;
            }
            // Paragraph i + 1 of the field code holds alternative i, and the code must hold at
            // least i + 2 paragraphs; e.g. c 2 needs four.
            if (field.Code.Paragraphs.Count < i + 2)
            {
                field.Delete();
                return;
            }
            string xml = field.Code.Paragraphs[i + 1].Range[false];
            field.Result.Front().InsertXML(xml);
            field.Delete();
        }
    }
}
