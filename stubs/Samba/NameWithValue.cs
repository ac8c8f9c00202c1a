// Stand-in for the POS host's editor drop-down value (the host program is not rebuilt).
using System.Collections.Generic;

namespace Samba.Presentation.Common.ModelBase
{
    /// <summary>
    /// A drop-down of the settings editor: the choices, and the chosen text.
    /// </summary>
    public class NameWithValue
    {
        public List<string> Values { get; } = new List<string>();

        public string Text { get; set; }

        /// <summary>
        /// Replaces the choices.
        /// </summary>
        public void UpdateValues(IEnumerable<string> values)
        {
            Values.Clear();
            Values.AddRange(values);
        }
    }
}
