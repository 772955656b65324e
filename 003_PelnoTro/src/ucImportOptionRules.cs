using System;
using System.Windows.Forms;
using VelsaTix.Exchange;

namespace PelnoTro
{
    /// <summary>
    /// The list of import rules: a row for each rule of the import options, with a check box (the entity
    /// may be imported) and, for a rule with a mode, the mode for entities that already exist.
    /// </summary>
    public class ucImportOptionRules : UserControl
    {
        public delegate void ImportOptionsChangedEventHandler(IImportOptions sender);

        /// <summary>
        /// Raised after a rule of the loaded options changed.
        /// </summary>
        public event ImportOptionsChangedEventHandler OnImportOptionsChanged;

        private readonly TableLayoutPanel _rules = new TableLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, ColumnCount = 2 };
        private IImportOptions _importOptions;

        public ucImportOptionRules()
        {
            Controls.Add(_rules);
        }

        /// <summary>
        /// Shows the rules of the given options; changes are written back to them.
        /// </summary>
        public void LoadImportOptions(IImportOptions importOptions)
        {
            _importOptions = importOptions;
            _rules.Controls.Clear();
            foreach (var property in typeof(IImportOptions).GetProperties())
            {
                var rule = property.GetValue(importOptions, null) as IImportOptionsRuleBase;
                if (rule == null)
                    continue;

                var allowed = new CheckBox { Name = property.Name, Text = property.Name, Checked = rule.Allowed, AutoSize = true };
                allowed.CheckedChanged += (sender, e) => { rule.Allowed = allowed.Checked; RaiseChanged(); };
                _rules.Controls.Add(allowed);

                var modeRule = rule as IImportOptionsRule;
                if (modeRule == null)
                {
                    _rules.Controls.Add(new Label());
                    continue;
                }
                var mode = new ComboBox { Name = property.Name + "Mode", DropDownStyle = ComboBoxStyle.DropDownList };
                foreach (var value in Enum.GetValues(typeof(ImportMode)))
                    mode.Items.Add(value);
                mode.SelectedItem = modeRule.Mode;
                mode.SelectedIndexChanged += (sender, e) => { modeRule.Mode = (ImportMode)mode.SelectedItem; RaiseChanged(); };
                _rules.Controls.Add(mode);
            }
        }

        private void RaiseChanged()
        {
            if (OnImportOptionsChanged != null)
                OnImportOptionsChanged(_importOptions);
        }
    }
}
