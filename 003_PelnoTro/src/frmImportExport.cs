/*
 * Drives the import/export window: a user is chosen, then one of that user's surveys, then either
 * the items to export or how imported items are shared, and the single action button runs the
 * operation of the selected tab. A main context with the user of id 1 only lists users, while a
 * separate user context is rebuilt by ReloadContext and handed to the import/export engine. The
 * two options objects live as long as the form and are rewritten from the controls by the Validate
 * methods, which also relabel and enable the action button. Every control handler goes through
 * those methods, so the options always match the screen before Export or Import reads them.
 */
namespace PelnoTro
{
    #region NAMESPACE REFERENCES

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    using VelsaTix.Core;
    using VelsaTix.Exchange;
    using VelsaTix.Survey;
    using VelsaTix.User;

    #endregion

    ///<summary>
    /// Main form for the exchange importation/exportation tool.
    ///</summary>
    public partial class frmImportExport : Form
    {
        /// <summary>
        /// These indices follow the order in which the designer adds the pages to tabControl1, with
        /// Export first and Import second.
        /// </summary>
        private const int TabExportIndex = 0;
        private const int TabImportIndex = 1;

        private readonly IContext _mainContext;

        /// <summary>
        /// Null until a real user is picked. ReloadContext then replaces or updates it, and it is
        /// used for loading surveys and for both operations.
        /// </summary>
        private IContext _userContext;

        /// <summary>
        /// These are single shared instances: the Validate methods overwrite their fields and
        /// Export or Import pass them on unchanged.
        /// </summary>
        private readonly IExportOptions _exportOptions = ImportExportFactory.GetExportOptions();
        private readonly IImportOptions _importOptions = ImportExportFactory.GetImportOptions();

        ///<summary>
        /// Object's constructor.
        ///</summary>
        public frmImportExport()
        {
            InitializeComponent();

            _mainContext = ContextFactory.CreateNewContext(null, null);
            IUser user = UserFactory.GetUser(_mainContext, 1);
            _mainContext.SetCurrentUser(user);

            // The rule list works on this same options object, so its edits land directly in
            // _importOptions.
            lstImportRules.LoadImportOptions(_importOptions);
            lstImportRules.OnImportOptionsChanged += lstImportRules_OnImportOptionsChanged;

            //Sharing 
            cmbPermission.SelectedIndex = 0;
            // The handler is attached only after the default item is chosen, so that assignment
            // does not trigger it.
            cmbPermission.SelectedIndexChanged += cmbPermission_SelectedIndexChanged;

            //Resharing
            cmbResharing.SelectedIndex = 0;
            cmbResharing.SelectedIndexChanged += cmbResharing_SelectedIndexChanged;

            tabControl1.SelectedIndexChanged += tabControl1_SelectedIndexChanged;
            tabControl1.TabIndex = TabExportIndex;

            // The users are loaded before the first validation, so the button starts disabled
            // while the user placeholder is selected.
            LoadUsers();
            ValidateActionState();
        }

        #region --- Receive data from resources ---

        private void LoadUsers()
        {
            IUserCollection userCollection = UserFactory.GetUserCollection(_mainContext);
            IList<DropdownItem> users = new List<DropdownItem>();
            // Row 0 is a placeholder with null Data, which is why every handler treats
            // SelectedIndex 0 or below as meaning no choice.
            users.Add(new DropdownItem("Please select a user"));
            foreach (IUser user in userCollection)
            {
                users.Add(new DropdownItem(user.Name, user));
            }

            cmbUsers.DataSource = users;
        }

        private void LoadSurveys()
        {
            // This reads _userContext, so ReloadContext must already have run for the chosen user.
            TalraRelCollection surveyCollection = SurveyFactory.GetCollection(_userContext, true);
            IList<DropdownItem> surveys = new List<DropdownItem>();
            surveys.Add(new DropdownItem("Please select a survey"));
            foreach (TalraRel survey in surveyCollection)
            {
                surveys.Add(new DropdownItem(survey.Name, survey));
            }

            cmbSurveys.DataSource = surveys;
            ValidateActionState();
        }

        #endregion

        /// <summary>
        /// A non-null user, or a missing context, always yields a fresh context for that user and
        /// survey. With only a survey, a context without a survey takes it in place, and a
        /// different survey Id gets a new context for the same user. The same Id, or a null survey
        /// with an existing context, changes nothing. For example, a context for user A on survey 5
        /// followed by a choice of survey 7 gives a new context for A on 7.
        /// </summary>
        private void ReloadContext(IUser user, TalraRel survey)
        {
            if (user != null || _userContext == null)
            {
                _userContext = ContextFactory.CreateNewContext(user, survey);
            }
            else if (survey != null)
            {
                if (_userContext.Survey == null)
                {
                    _userContext.SetCurrentSurvey(survey);
                }
                else if (_userContext.Survey.Id != survey.Id)
                {
                    IUser thruser = _userContext.User;
                    _userContext = ContextFactory.CreateNewContext(thruser, survey);
                }
            }            
        }

        /// <summary>
        /// Each half returns at once unless its own tab is selected, so only the visible tab sets
        /// the button's text and state.
        /// </summary>
        private void ValidateActionState()
        {
            ValidateExportActionState();
            ValidateImportActionState();
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ValidateActionState();
        }

        private void btnAction_Click(object sender, EventArgs e)
        {
            switch (tabControl1.SelectedIndex)
            {
                case TabExportIndex:
                    Export();
                    break;
                case TabImportIndex:
                    Import();
                    break;
            }
        }

        private void cmbUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the placeholder row.
            if (cmbUsers.SelectedIndex <= 0)
            {
                // The survey list is empty until a first user is chosen.
                if (cmbSurveys.Items.Count > 0)
                    cmbSurveys.SelectedIndex = 0;
                // The survey list stays locked until a real user is chosen again.
                cmbSurveys.Enabled = false;
                ValidateActionState();
                return;
            }

            IUser user = (IUser)((DropdownItem)cmbUsers.SelectedItem).Data;
            // Passing a user always builds a fresh context with no survey, so the surveys are then
            // loaded for this user alone.
            ReloadContext(user, null);
            LoadSurveys();
            cmbSurveys.Enabled = true;
        }

        private void cmbSurveys_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The placeholder row carries null Data, and ReloadContext(null, null) leaves the
            // existing context as it is.
            TalraRel survey = (TalraRel)((DropdownItem)cmbSurveys.SelectedItem).Data;
            ReloadContext(null, survey);
            ValidateActionState();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Exits the whole application rather than only closing this form.
            System.Windows.Forms.Application.Exit();
        }

        #region --- Export management ---

        private void Export()
        {
            if (cmbSurveys.SelectedIndex <= 0)
                return;
            
            SaveFileDialog saveFileDialog = new SaveFileDialog()
                                                {
                                                    Filter = "SyvonixVista Bundle (*.avbundle)|*.avbundle"
                                                };

            if (saveFileDialog.ShowDialog() != DialogResult.OK)
                return;

            // Both buttons stay disabled while the bundle is written, and the finally block
            // re-enables them even if an exception is thrown.
            btnAction.Enabled = false;
            btnClose.Enabled = false;

            try
            {
                // FileMode.Create replaces any existing file with the same name.
                using (FileStream fs = new FileStream(saveFileDialog.FileName, FileMode.Create))
                {
                    IImportExport importExport = ImportExportFactory.GetImportExport(_userContext);
                    // The engine signals failure by returning false, and the message comes from
                    // LastException, or from a fixed text when that is null.
                    if (!importExport.Export(fs, _exportOptions))
                    {
                        var message = importExport.LastException != null ? importExport.LastException.Message : "Unknown exception";
                        MessageBox.Show(message);
                    }
                    else
                    {
                        MessageBox.Show("Success!");
                    }
                }
            }
            finally
            {
                btnAction.Enabled = true;
                btnClose.Enabled = true;
            }
        }

        /// <summary>
        /// Copies every checkbox into _exportOptions on each call. The button needs a real user, a
        /// real survey and options that pass ValidateOptions.
        /// </summary>
        private void ValidateExportActionState()
        {
            if (tabControl1.SelectedIndex != TabExportIndex)
                return;

            _exportOptions.CalculatedQuestions = chkVariables.Checked;
            _exportOptions.ChartTemplates = chkCharts.Checked;
            _exportOptions.Packages = chkPackages.Checked;
            _exportOptions.Portfolios = chkPortfolios.Checked;
            _exportOptions.ProfileQuestions = chkProfiles.Checked;
            _exportOptions.ScheduledTasks = chkTasks.Checked;
            _exportOptions.SubPopulations = chkSubPops.Checked;
            _exportOptions.SurveySettings = chkUserSurveySettings.Checked;
            _exportOptions.TabStyles = chkTabStyles.Checked;
            _exportOptions.Weightings = chkWeighitngs.Checked;
            _exportOptions.XTabSettings = chkXTabSettings.Checked;

            btnAction.Text = "Export";
            btnAction.Enabled = (cmbUsers.SelectedIndex > 0 && cmbSurveys.SelectedIndex > 0 && _exportOptions.ValidateOptions());
        }

        /// <summary>
        /// Like every checkbox handler below, this only revalidates, which refreshes both the
        /// export options and the button.
        /// </summary>
        private void chkXTabSettings_CheckedChanged(object sender, EventArgs e)
        {
            ValidateExportActionState();
        }

        private void chkVariables_CheckedChanged(object sender, EventArgs e)
        {
            ValidateExportActionState();
        }

        private void chkWeighitngs_CheckedChanged(object sender, EventArgs e)
        {
            ValidateExportActionState();
        }

        private void chkPortfolios_CheckedChanged(object sender, EventArgs e)
        {
            ValidateExportActionState();
        }

        private void chkProfiles_CheckedChanged(object sender, EventArgs e)
        {
            ValidateExportActionState();
        }

        private void chkPackages_CheckedChanged(object sender, EventArgs e)
        {
            ValidateExportActionState();
        }

        private void chkSubPops_CheckedChanged(object sender, EventArgs e)
        {
            ValidateExportActionState();
        }

        private void chkUserSurveySettings_CheckedChanged(object sender, EventArgs e)
        {
            ValidateExportActionState();
        }

        private void chkTasks_CheckedChanged(object sender, EventArgs e)
        {
            ValidateExportActionState();
        }

        private void chkCharts_CheckedChanged(object sender, EventArgs e)
        {
            ValidateExportActionState();
        }

        private void chkTabStyles_CheckedChanged(object sender, EventArgs e)
        {
            ValidateExportActionState();
        }

        #endregion        

        #region --- Import management ---

        private void Import()
        {
            // Returns without any message when no survey is selected or no file has been chosen.
            if (cmbSurveys.SelectedIndex <= 0 || txtImportFile.Text == "")
                return;

            btnAction.Enabled = false;
            btnClose.Enabled = false;

            try
            {
                // The file is opened read-only and must still exist. An exception from opening it
                // leaves this method after the finally block has re-enabled the buttons.
                using (FileStream fs = new FileStream(txtImportFile.Text, FileMode.Open, FileAccess.Read))
                {
                    IImportExport importExport = ImportExportFactory.GetImportExport(_userContext);

                    if (!importExport.Import(fs, _importOptions))
                    {
                        string message = importExport.LastException != null ? importExport.LastException.Message : "Unknown exception";
                        MessageBox.Show(message);
                    }
                    else
                    {
                        MessageBox.Show("Success!");
                    }
                }
            }
            finally
            {
                btnAction.Enabled = true;
                btnClose.Enabled = true;
            }
        }

        private void ValidateImportActionState()
        {
            if (tabControl1.SelectedIndex != TabImportIndex)
                return;
            
            // The resharing index passes straight through: Cannot share is 0 and Can share is 1.
            _importOptions.ResharingPermission = cmbResharing.SelectedIndex;
            // The sharing index is shifted by one, so View only, Can edit and Is owner become 1, 2
            // and 3.
            _importOptions.SharingPermission = cmbPermission.SelectedIndex + 1;

            btnAction.Text = "Import";
            // Unlike export, import also needs a file path.
            btnAction.Enabled = (cmbUsers.SelectedIndex > 0 
                                && cmbSurveys.SelectedIndex > 0 
                                && txtImportFile.Text.Length > 0
                                && _importOptions.ValidateOptions());
        }

        private void btnImportBrowse_Click(object sender, EventArgs e)
        {
            // CheckFileExists makes the dialog reject names of files that do not exist.
            OpenFileDialog openFileDialog = new OpenFileDialog()
                                                {
                                                    Filter = "SyvonixVista Bundle (*.avbundle)|*.avbundle",
                                                    CheckFileExists = true,
                                                };

            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return;

            // The text box is read-only, so this is the only place where the import path is set.
            // Revalidating here can enable the button right away.
            txtImportFile.Text = openFileDialog.FileName;
            ValidateImportActionState();
        }

        /// <summary>
        /// Raised after the rule list changes the shared options, so that ValidateOptions runs on
        /// them again.
        /// </summary>
        private void lstImportRules_OnImportOptionsChanged(IImportOptions sender)
        {
            ValidateImportActionState();
        }

        /// <summary>
        /// Revalidating copies the new choice into _importOptions.
        /// </summary>
        private void cmbResharing_SelectedIndexChanged(object sender, EventArgs e)
        {
            ValidateImportActionState();
        }

        private void cmbPermission_SelectedIndexChanged(object sender, EventArgs e)
        {
            ValidateImportActionState();
        }

        #endregion
    }
}
