/*
 * Describes one input of a question window: its label, its kind, and the value that matters for
 * that kind, which is BoolValue, TextValue with suggestions, or SelectedIndex into Choices. Each
 * factory method sets the kind and its value together, so a caller reads back only the value that
 * matches Kind.
 */
using System.Collections.Generic;

namespace DorbeRixLibraries.ViewModels
{
    public enum QuestionFieldKind
    {
        Check,
        Text,
        Choice
    }

    /// <summary>One answer of a question window: a check box, a text (with suggestions) or a choice in a list.</summary>
    public class QuestionField
    {
        public string Label { get; set; } = "";
        public QuestionFieldKind Kind { get; set; }
        public bool BoolValue { get; set; }
        public string TextValue { get; set; } = "";
        public List<string> Suggestions { get; set; } = new List<string>();
        public List<string> Choices { get; set; } = new List<string>();
        public int SelectedIndex { get; set; }

        public static QuestionField Check(string label, bool value) =>
            new QuestionField { Label = label, Kind = QuestionFieldKind.Check, BoolValue = value };

        /// <summary>
        /// A null value becomes "" and the suggestions are copied into a new list, so later changes
        /// to the caller's sequence do not reach the field.
        /// </summary>
        public static QuestionField Text(string label, string value, IEnumerable<string> suggestions = null) =>
            new QuestionField { Label = label, Kind = QuestionFieldKind.Text, TextValue = value ?? "", Suggestions = new List<string>(suggestions ?? new string[0]) };

        /// <summary>
        /// The choices list is kept as given, not copied, and the index is not checked against it.
        /// </summary>
        public static QuestionField Choice(string label, List<string> choices, int selectedIndex) =>
            new QuestionField { Label = label, Kind = QuestionFieldKind.Choice, Choices = choices, SelectedIndex = selectedIndex };
    }
}
