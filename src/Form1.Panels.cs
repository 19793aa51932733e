/*
 * Switches the main window between its content panels and top-menu strips, and keeps the left and
 * top menu button images in step with which panel is showing. Most navigation handlers follow the
 * same order. First they reset hover images with ClearMenuLeftHover and ClearMenuTopHover. Then
 * they hide panels with PannelliOff and PannelliMenuOff, show the new panel and strip, and finally
 * call UpdateMenuTop and UpdateMenuLeft, which decide highlights by reading panels' Visible flags.
 * Grid handlers share CustomHandleDataGridViewCellMouseDown, which records the selected row index
 * as a string in each grid's Tag for later handlers to read back. Device attach and removal
 * handlers enable or disable device-dependent controls and re-arm the firmware version check in
 * CheckFWUpgrade through Module1.flagLogin.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace HIDBootLoader
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Closes the calendar popup, re-enables the date box and writes SelectionStart as a short
		/// date in the current culture; monthCalendarInstallazione_MouseLeave closes the popup
		/// without writing a date.
		/// </summary>
		private void monthCalendarInstallazione_DateSelected(object sender, DateRangeEventArgs e)
		{
			this.monthCalendarInstallazione.Visible = false;
			this.tbDataInstallazione.Enabled = true;
			this.tbDataInstallazione.Text = this.monthCalendarInstallazione.SelectionStart.ToShortDateString();
		}
		/// <summary>
		/// Resets to image 0 only the left button of the section whose panels are visible now,
		/// checking Letture first, then Impostazioni, else Impianto. Callers run it before
		/// PannelliOff, because afterwards no panel would be visible and the Impianto button would
		/// always be chosen.
		/// </summary>
		private void ClearMenuLeftHover()
		{
			if (this.panel_Lettura.Visible || this.panel_DeskLetture.Visible)
			{
				this.button_MenuPrincipaleLeftLetture.BackgroundImage = this.imageList_BackgroundButton200_60.Images[0];
			}
			else
			{
				if (this.panel_ImpostazioniLC.Visible || this.panel_ImpostazioniSW.Visible)
				{
					this.button_MenuPrincipaleLeftImpostazioni.BackgroundImage = this.imageList_BackgroundButton200_60.Images[0];
				}
				else
				{
					this.button_MenuPrincipaleLeftImpianto.BackgroundImage = this.imageList_BackgroundButton200_60.Images[0];
				}
			}
		}
		/// <summary>
		/// Puts every top-menu button back to image 0; callers follow with UpdateMenuTop to re-mark
		/// the current one.
		/// </summary>
		private void ClearMenuTopHover()
		{
			this.button_MenuTopImpiantoAnagraficaImpianto.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopSelezionaImpianto.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopSelezionaImpianto.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopCreaImpianto.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopImpiantoInfoImpianto.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopApriLettura.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopImpostazioniLC.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopImpostazioniSW.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopCMBusSetupContatori.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopCMBusRicercaContatori.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopCMBusLettureImpianto.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopCMBusBack.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopWMBusSetupRepeater.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopWMBusSetupContatori.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopWMBusRicercaContatori.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopWMBusLetturaContatori.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.button_MenuTopWMBusBack.BackgroundImage = this.imageList_Background128_100.Images[0];
		}
		/// <summary>
		/// Gives image 2 to the left button of the section owning a visible panel, with priority
		/// Letture, Impianto, Impostazioni; if none is visible nothing changes. It never resets
		/// other buttons. Example: leaving the Impianto button while panel_InfoImpianto is shown
		/// sets image 0, then this call restores image 2.
		/// </summary>
		private void UpdateMenuLeft()
		{
			if (this.panel_DeskLetture.Visible || this.panel_Lettura.Visible)
			{
				this.button_MenuPrincipaleLeftLetture.BackgroundImage = this.imageList_BackgroundButton200_60.Images[2];
			}
			else
			{
				if (this.panel_ListaImpianti.Visible || this.panel_InfoImpianto.Visible || this.panel_AnagraficaImpianto.Visible || this.panel_NuovaLettura.Visible || this.panel_CMBusSetupContatori.Visible || this.panel_CMBusRicercaContatori.Visible || this.panel_ListaImpianti.Visible)
				{
					this.button_MenuPrincipaleLeftImpianto.BackgroundImage = this.imageList_BackgroundButton200_60.Images[2];
				}
				else
				{
					if (this.panel_ImpostazioniSW.Visible || this.panel_ImpostazioniLC.Visible)
					{
						this.button_MenuPrincipaleLeftImpostazioni.BackgroundImage = this.imageList_BackgroundButton200_60.Images[2];
					}
				}
			}
		}
		/// <summary>
		/// Hides all six top-menu strips; callers then make exactly the one they need visible.
		/// </summary>
		private void PannelliMenuOff()
		{
			this.panel_MenuTopImpianto.Visible = false;
			this.panel_MenuTopSelezionaImpianto.Visible = false;
			this.panel_MenuTopSelezionaLettura.Visible = false;
			this.panel_MenuTopImpostazioni.Visible = false;
			this.panel_MenuTopCMBus.Visible = false;
			this.panel_MenuTopWMBus.Visible = false;
		}
		/// <summary>
		/// Hides only direct children of panelContent whose exact runtime type is Panel. Because
		/// the test is type equality, a TableLayoutPanel or any other Panel subclass placed there
		/// stays visible, and panels nested deeper are not touched.
		/// </summary>
		private void PannelliOff()
		{
			foreach (Control control in this.panelContent.Controls)
			{
				if (control.GetType() == typeof(Panel))
				{
					control.Visible = false;
				}
			}
		}
		/// <summary>
		/// Resets the meter search view to its idle state before showing it: results cleared, Start
		/// enabled, Stop disabled, progress 0 and every counter label "-". It calls PannelliOff
		/// itself, so callers that already did just hide panels twice.
		/// </summary>
		private void VisualizzaPannello_CMBUSRicercaContatori()
		{
			this.PannelliOff();
			this.tlContatoriRicercaContainer.Controls.Clear();
			this.btnStopRicercaContatori.Enabled = false;
			this.btnStartRicercaContatori.Enabled = true;
			this.lbStatoRicercaCorrente.Text = new string(Module1.LanguageStrings[147]);
			this.pbRicercaContatori.Value = 0;
			this.panel_RicercaDatiContatore.Visible = false;
			this.lbNuoviContatoriRicercaCorrente.Text = "-";
			this.lbContatoriTotaliRicercaCorrente.Text = "-";
			this.lbIndirizzoRicercaCorrente.Text = "-";
			this.lbCurrentBaudrate.Text = "-";
			this.panel_CMBusRicercaContatori.Visible = true;
			this.btnRicercaNextStep.Enabled = false;
			this.UpdateTableLayoutScanDeviceFound(1);
		}
		/// <summary>
		/// Only makes the list visible; it neither hides other panels nor fills the list, which
		/// btnApriImpianto_Click leaves to PannelloListaImpianti.
		/// </summary>
		private void VisualizzaPannello_ListaImpianti()
		{
			this.panel_ListaImpianti.Visible = true;
		}
		private void btnApriImpianto_Click(object sender, EventArgs e)
		{
			this.VisualizzaPannello_ListaImpianti();
			this.PannelloListaImpianti();
		}
		/// <summary>
		/// Every control in tableLayoutPanelImpianti is cast to Button, so that table must contain
		/// only buttons. All are repainted white, then the clicked one is highlighted. Its Tag
		/// string is the plant id, e.g. Tag "12" sets SelectedImpiantoId to 12 and shows plant 12.
		/// A non-numeric tag makes Convert.ToInt32 throw FormatException.
		/// </summary>
		private void btnImpianto_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < this.tableLayoutPanelImpianti.Controls.Count; i++)
			{
				Button button = (Button)this.tableLayoutPanelImpianti.Controls[i];
				button.BackColor = Color.White;
			}
			Button clickedButton = (Button)sender;
			clickedButton.BackColor = this.ButtonColorMouseOver;
			int idImpianto = Convert.ToInt32((string)clickedButton.Tag);
			Module1.SelectedImpiantoId = idImpianto;
			this.mostraDatiImpianti(idImpianto);
		}
		private void mostraAnteprimaLettura(int id_impianto)
		{
		}
		private void panelHeaderAnagraficaImpianto_MouseEnter(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Hover enter and leave for this and the other grids below go to the shared helpers, which
		/// receive the grid as sender.
		/// </summary>
		private void dataGridView_ListaContatoriSetup_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			this.CustomHandleDataGridViewCellMouseEnter(sender, e);
		}
		private void dataGridView_ListaContatoriSetup_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
		{
			this.CustomHandleDataGridViewCellMouseLeave(sender, e);
		}
		/// <summary>
		/// RowIndex is -1 for the header row, so the inner check skips header clicks. Column 3's
		/// formatted text is parsed as the meter id, e.g. "7" opens ViewSetupContatore(7).
		/// </summary>
		private void dataGridView_ListaContatoriSetup_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.RowIndex <= this.dataGridView_ListaContatoriSetup.RowCount)
			{
				if (e.RowIndex >= 0)
				{
					this.CustomHandleDataGridViewCellMouseDown(this.dataGridView_ListaContatoriSetup, e.RowIndex);
					this.ViewSetupContatore(Convert.ToInt32(this.dataGridView_ListaContatoriSetup.Rows[e.RowIndex].Cells[3].FormattedValue.ToString()));
				}
			}
		}
		/// <summary>
		/// Same pattern, reading the id from column 2 and also passing the row index to
		/// ViewDataBlockDetails.
		/// </summary>
		private void dataGridView_SetupContatoriDatablock_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.RowIndex <= this.dataGridView_SetupContatoriDatablock.RowCount)
			{
				if (e.RowIndex >= 0)
				{
					this.CustomHandleDataGridViewCellMouseDown(this.dataGridView_SetupContatoriDatablock, e.RowIndex);
					this.ViewDataBlockDetails(Convert.ToInt32(this.dataGridView_SetupContatoriDatablock.Rows[e.RowIndex].Cells[2].FormattedValue.ToString()), e.RowIndex);
				}
			}
		}
		private void dataGridView_SetupContatoriDatablock_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			this.CustomHandleDataGridViewCellMouseEnter(sender, e);
		}
		private void dataGridView_SetupContatoriDatablock_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
		{
			this.CustomHandleDataGridViewCellMouseLeave(sender, e);
		}
		/// <summary>
		/// Opens the calendar popup and disables the text box so it cannot be edited while the
		/// popup is up; DateSelected or MouseLeave on the calendar undo both.
		/// </summary>
		private void textBox_SetupContatoriDataInstallazione_MouseClick(object sender, MouseEventArgs e)
		{
			this.monthCalendar_SetupContatori.Visible = true;
			this.textBox_SetupContatoriDataInstallazione.Enabled = false;
		}
		private void monthCalendar_SetupContatori_DateSelected(object sender, DateRangeEventArgs e)
		{
			this.textBox_SetupContatoriDataInstallazione.Text = this.monthCalendar_SetupContatori.SelectionStart.ToShortDateString();
			this.textBox_SetupContatoriDataInstallazione.Enabled = true;
			this.monthCalendar_SetupContatori.Visible = false;
		}
		/// <summary>
		/// Leaving the calendar closes it and keeps the box's previous text.
		/// </summary>
		private void monthCalendar_SetupContatori_MouseLeave(object sender, EventArgs e)
		{
			this.textBox_SetupContatoriDataInstallazione.Enabled = true;
			this.monthCalendar_SetupContatori.Visible = false;
		}
		private void monthCalendarInstallazione_MouseLeave(object sender, EventArgs e)
		{
			this.tbDataInstallazione.Enabled = true;
			this.monthCalendarInstallazione.Visible = false;
		}
		private void btnDeskImpianto_RicercaContatori_Click(object sender, EventArgs e)
		{
			this.VisualizzaPannello_CMBUSRicercaContatori();
		}
		private void btnDeskImpianto_DatiImpianti_Click(object sender, EventArgs e)
		{
			this.VisualizzaPannello_AnagraficaImpianto();
		}
		/// <summary>
		/// Each left-menu hover handler sets its own image (1 on enter, 0 on leave) and then calls
		/// UpdateMenuLeft, which sets image 2 again if that button's section is the active one.
		/// </summary>
		private void button_MenuPrincipaleLeftLetture_MouseEnter(object sender, EventArgs e)
		{
			this.button_MenuPrincipaleLeftLetture.BackgroundImage = this.imageList_BackgroundButton200_60.Images[1];
			this.UpdateMenuLeft();
		}
		private void button_MenuPrincipaleLeftLetture_MouseLeave(object sender, EventArgs e)
		{
			this.button_MenuPrincipaleLeftLetture.BackgroundImage = this.imageList_BackgroundButton200_60.Images[0];
			this.UpdateMenuLeft();
		}
		private void button_MenuPrincipaleLeftImpostazioni_MouseEnter(object sender, EventArgs e)
		{
			this.button_MenuPrincipaleLeftImpostazioni.BackgroundImage = this.imageList_BackgroundButton200_60.Images[1];
			this.UpdateMenuLeft();
		}
		private void button_MenuPrincipaleLeftImpostazioni_MouseLeave(object sender, EventArgs e)
		{
			this.button_MenuPrincipaleLeftImpostazioni.BackgroundImage = this.imageList_BackgroundButton200_60.Images[0];
			this.UpdateMenuLeft();
		}
		private void button_MenuPrincipaleLeftImpianto_MouseEnter(object sender, EventArgs e)
		{
			this.button_MenuPrincipaleLeftImpianto.BackgroundImage = this.imageList_BackgroundButton200_60.Images[1];
			this.UpdateMenuLeft();
		}
		private void button_MenuPrincipaleLeftImpianto_MouseLeave(object sender, EventArgs e)
		{
			this.button_MenuPrincipaleLeftImpianto.BackgroundImage = this.imageList_BackgroundButton200_60.Images[0];
			this.UpdateMenuLeft();
		}
		private void button_MenuPrincipaleLeftEsci_MouseEnter(object sender, EventArgs e)
		{
			this.button_MenuPrincipaleLeftEsci.BackgroundImage = this.imageList_BackgroundButton200_60.Images[1];
			this.UpdateMenuLeft();
		}
		/// <summary>
		/// ExitRequested is set to 1 by the Esci click before Close, so once exit has started the
		/// button is no longer repainted as the pointer leaves it.
		/// </summary>
		private void button_MenuPrincipaleLeftEsci_MouseLeave(object sender, EventArgs e)
		{
			if (Module1.ExitRequested == 0)
			{
				this.button_MenuPrincipaleLeftEsci.BackgroundImage = this.imageList_BackgroundButton200_60.Images[0];
				this.UpdateMenuLeft();
			}
		}
		/// <summary>
		/// PannelliOff runs before PannelloListaLetture so that the panels shown by the list
		/// builder are not hidden again; the Lettura strip is then the only top strip shown.
		/// </summary>
		private void button_MenuTopApriLettura_Click(object sender, EventArgs e)
		{
			this.PannelliOff();
			this.PannelloListaLetture();
			this.PannelliMenuOff();
			this.ClearMenuTopHover();
			this.panel_MenuTopSelezionaLettura.Visible = true;
			this.UpdateMenuTop();
		}
		/// <summary>
		/// Buttons inside an already open strip change only the content panel; the strip itself
		/// stays as it is.
		/// </summary>
		private void button_MenuTopCMBusRicercaContatori_Click(object sender, EventArgs e)
		{
			this.ClearMenuTopHover();
			this.PannelliOff();
			this.VisualizzaPannello_CMBUSRicercaContatori();
			this.UpdateMenuTop();
		}
		private void button_MenuTopImpiantoAnagraficaImpianto_Click(object sender, EventArgs e)
		{
			this.ClearMenuTopHover();
			this.PannelliOff();
			this.VisualizzaPannello_AnagraficaImpianto();
			this.UpdateMenuTop();
		}
		/// <summary>
		/// Hides only the Impianto strip before showing the plant selection strip; other strips
		/// keep their visibility.
		/// </summary>
		private void button_MenuTopSelezionaImpianto_Click(object sender, EventArgs e)
		{
			this.PannelliOff();
			this.PannelloListaImpianti();
			this.ClearMenuTopHover();
			this.panel_MenuTopImpianto.Visible = false;
			this.panel_MenuTopSelezionaImpianto.Visible = true;
			this.UpdateMenuTop();
		}
		/// <summary>
		/// Stops worker threads first, then sets ExitRequested (read by the MouseLeave handler) and
		/// closes; Form1_FormClosed calls KillAllThread again, where the IsAlive checks skip
		/// threads already ended.
		/// </summary>
		private void button_MenuPrincipaleLeftEsci_Click(object sender, EventArgs e)
		{
			this.KillAllThread();
			Module1.ExitRequested = 1;
			this.Close();
		}
		/// <summary>
		/// Hover images are cleared before PannelliOff because ClearMenuLeftHover picks its button
		/// from the panels still visible for the section being left.
		/// </summary>
		private void button_MenuPrincipaleLeftLetture_Click(object sender, EventArgs e)
		{
			this.ClearMenuLeftHover();
			this.ClearMenuTopHover();
			this.PannelliOff();
			this.PannelliMenuOff();
			this.panel_MenuTopSelezionaLettura.Visible = true;
			this.PannelloListaLetture();
			this.UpdateMenuTop();
			this.UpdateMenuLeft();
		}
		/// <summary>
		/// Only shows or hides the plant selector; the reading table is refreshed when a plant is
		/// chosen in the combo box.
		/// </summary>
		private void radioButton_FiltraLetturePerImpianto_CheckedChanged(object sender, EventArgs e)
		{
			if (this.radioButton_FiltraLetturePerImpianto.Checked)
			{
				this.panel_LettureSelezioneImpianto.Visible = true;
			}
			else
			{
				this.panel_LettureSelezioneImpianto.Visible = false;
			}
		}
		private void radioButton_FiltraLetturePerData_CheckedChanged(object sender, EventArgs e)
		{
			if (this.radioButton_FiltraLetturePerData.Checked)
			{
				this.panel_LettureSelezioneDate.Visible = true;
			}
			else
			{
				this.panel_LettureSelezioneDate.Visible = false;
			}
			this.UpdateTableLayoutLetture();
		}
		private void comboBox_LettureSelezioneImpianto_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.UpdateTableLayoutLetture();
		}
		/// <summary>
		/// Setting both combos to -1 clears the plant filter. Changing
		/// comboBox_LettureSelezioneImpianto's index can also raise its SelectedIndexChanged, which
		/// refreshes the table again.
		/// </summary>
		private void radioButton_LettureTuttiImpianti_CheckedChanged(object sender, EventArgs e)
		{
			if (this.radioButton_LettureTuttiImpianti.Checked)
			{
				this.comboBox_LettureSelezioneImpianto.SelectedIndex = -1;
				this.comboBox_LettureSelezioneImpiantoId.SelectedIndex = -1;
				this.UpdateTableLayoutLetture();
			}
		}
		private void dateTimePicker_LettureTo_ValueChanged(object sender, EventArgs e)
		{
			this.UpdateTableLayoutLetture();
		}
		private void dateTimePicker_LettureFrom_ValueChanged(object sender, EventArgs e)
		{
			this.UpdateTableLayoutLetture();
		}
		/// <summary>
		/// Highlights the clicked row, which stores its index in the grid Tag for
		/// checkBox_LetturaCheckToLog_CheckedChanged. Column 5's value is the key passed to
		/// UpdateTableDatiLettura on table LETTURE_CONTATORI, with last argument 1 when the log box
		/// is checked and 0 otherwise. Row 0 of the detail grid is then highlighted.
		/// </summary>
		private void dataGridView_LetturaListaContatori_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.RowIndex <= this.dataGridView_LetturaListaContatori.RowCount)
			{
				if (e.RowIndex >= 0)
				{
					this.CustomHandleDataGridViewCellMouseDown(this.dataGridView_LetturaListaContatori, e.RowIndex);
					if (this.checkBox_LetturaCheckToLog.Checked)
					{
						this.UpdateTableDatiLettura(this.dataGridView_LettureDatiContatore, this.dataGridView_LetturaListaContatori.Rows[e.RowIndex].Cells[5].Value.ToString(), "LETTURE_CONTATORI", 1);
					}
					else
					{
						this.UpdateTableDatiLettura(this.dataGridView_LettureDatiContatore, this.dataGridView_LetturaListaContatori.Rows[e.RowIndex].Cells[5].Value.ToString(), "LETTURE_CONTATORI", 0);
					}
					this.CustomHandleDataGridViewCellMouseDown(this.dataGridView_LettureDatiContatore, 0);
				}
			}
		}
		private void dataGridView_LetturaListaContatori_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			this.CustomHandleDataGridViewCellMouseEnter(sender, e);
		}
		private void dataGridView_LetturaListaContatori_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
		{
			this.CustomHandleDataGridViewCellMouseLeave(sender, e);
		}
		private void dataGridView_LettureDatiContatore_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
		{
			this.CustomHandleDataGridViewCellMouseLeave(sender, e);
		}
		private void dataGridView_LettureDatiContatore_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			this.CustomHandleDataGridViewCellMouseEnter(sender, e);
		}
		private void dataGridView_NuovaLetturaContatori_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
		{
			this.CustomHandleDataGridViewCellMouseLeave(sender, e);
		}
		private void dataGridView_NuovaLetturaContatori_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			this.CustomHandleDataGridViewCellMouseEnter(sender, e);
		}
		/// <summary>
		/// Writes RowIndex into Tag as a string and paints every cell of that row Silver and all
		/// other rows White. BackColor and SelectionBackColor are set together so the chosen row
		/// looks the same whether or not the grid has focus. Example: RowIndex 2 in a four-row grid
		/// leaves Tag "2", row 2 silver and rows 0, 1 and 3 white. RowIndex -1 paints every row
		/// white. The work grows with rows times columns.
		/// </summary>
		private void CustomHandleDataGridViewCellMouseDown(DataGridView table, int RowIndex)
		{
			table.Tag = Convert.ToString(RowIndex);
			for (int i = 0; i < table.RowCount; i++)
			{
				for (int j = 0; j < table.ColumnCount; j++)
				{
					if (RowIndex == i)
					{
						table.Rows[i].Cells[j].Style.BackColor = Color.Silver;
						table.Rows[i].Cells[j].Style.SelectionBackColor = Color.Silver;
					}
					else
					{
						table.Rows[i].Cells[j].Style.BackColor = Color.White;
						table.Rows[i].Cells[j].Style.SelectionBackColor = Color.White;
					}
				}
			}
		}
		/// <summary>
		/// The highlight runs before the range check, so a header click (RowIndex -1) clears the
		/// highlight and stores "-1". Valid rows load details from LETTURE_CONTATORI_TEMP with last
		/// argument 0.
		/// </summary>
		private void dataGridView_NuovaLetturaContatori_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			this.CustomHandleDataGridViewCellMouseDown(this.dataGridView_NuovaLetturaContatori, e.RowIndex);
			if (e.RowIndex < this.dataGridView_NuovaLetturaContatori.RowCount)
			{
				if (e.RowIndex >= 0)
				{
					this.UpdateTableDatiLettura(this.dataGridView_NuovaLetturaDatiContatore, this.dataGridView_NuovaLetturaContatori.Rows[e.RowIndex].Cells[5].Value.ToString(), "LETTURE_CONTATORI_TEMP", 0);
				}
			}
		}
		/// <summary>
		/// Reloads the details for the row index saved in the grid Tag by the highlight helper; a
		/// Tag of "-1", left by a header click, skips the reload.
		/// </summary>
		private void checkBox_LetturaCheckToLog_CheckedChanged(object sender, EventArgs e)
		{
			if (Convert.ToInt32(this.dataGridView_LetturaListaContatori.Tag) >= 0)
			{
				if (this.checkBox_LetturaCheckToLog.Checked)
				{
					this.UpdateTableDatiLettura(this.dataGridView_LettureDatiContatore, this.dataGridView_LetturaListaContatori.Rows[Convert.ToInt32(this.dataGridView_LetturaListaContatori.Tag)].Cells[5].Value.ToString(), "LETTURE_CONTATORI", 1);
				}
				else
				{
					this.UpdateTableDatiLettura(this.dataGridView_LettureDatiContatore, this.dataGridView_LetturaListaContatori.Rows[Convert.ToInt32(this.dataGridView_LetturaListaContatori.Tag)].Cells[5].Value.ToString(), "LETTURE_CONTATORI", 0);
				}
				this.CustomHandleDataGridViewCellMouseDown(this.dataGridView_LettureDatiContatore, 0);
			}
		}
		private void dataGridView_LettureDatiContatore_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			this.CustomHandleDataGridViewCellMouseDown(this.dataGridView_LettureDatiContatore, e.RowIndex);
		}
		/// <summary>
		/// Same order as the Letture click: hover reset, hide panels and strips, show the
		/// Impostazioni strip and LC settings, then re-mark both menus.
		/// </summary>
		private void button_MenuPrincipaleLeftImpostazioni_Click(object sender, EventArgs e)
		{
			this.ClearMenuLeftHover();
			this.ClearMenuTopHover();
			this.PannelliOff();
			this.PannelliMenuOff();
			this.panel_MenuTopImpostazioni.Visible = true;
			this.PannelloImpostazioniLC();
			this.UpdateMenuTop();
			this.UpdateMenuLeft();
		}
		private void button_MenuTopImpostazioniLC_Click(object sender, EventArgs e)
		{
			this.ClearMenuTopHover();
			this.PannelliOff();
			this.PannelloImpostazioniLC();
			this.UpdateMenuTop();
		}
		/// <summary>
		/// The SW settings panel is made visible here after PannelloImpostazioniSW runs.
		/// </summary>
		private void button_MenuTopImpostazioniSW_Click(object sender, EventArgs e)
		{
			this.ClearMenuTopHover();
			this.PannelliOff();
			this.PannelloImpostazioniSW();
			this.panel_ImpostazioniSW.Visible = true;
			this.UpdateMenuTop();
		}
		/// <summary>
		/// Clears the content area and top hover without showing any new panel here.
		/// </summary>
		private void button_MenuTopImpostazioniAbout_Click(object sender, EventArgs e)
		{
			this.PannelliOff();
			this.ClearMenuTopHover();
			this.UpdateMenuTop();
		}
		/// <summary>
		/// Runs only while flagLogin is 1, a device is attached, TypeOfDeviceAttached is 2 and
		/// strFWVer is non-empty. A version below 1.3 triggers the upgrade: 1.2 (major 1, minor 2)
		/// and 0.9 (major 0) qualify, while 1.3 and 2.0 do nothing.
		/// </summary>
		private void CheckFWUpgrade()
		{
			if (Module1.flagLogin == 1 && this.deviceAttached && this.TypeOfDeviceAttached == 2 && !(this.strFWVer == ""))
			{
				if (Module1.FWVersionMajor < 1 || (Module1.FWVersionMajor == 1 && Module1.FWVersionMinor < 3))
				{
					this.pathFWUpgrade = "fw\\FWLC1_V1R3.hex";
					// Clearing flagLogin makes the check run once per attach; UIDeviceRemoved sets
					// it back to 1.
					Module1.flagLogin = 0;
					// A non-zero FWUpgradeAccepted means the upgrade was already accepted, so the
					// LC settings view opens and ResetLevelConverter(1) runs without asking.
					if (Module1.FWUpgradeAccepted != 0)
					{
						Module1.FWUpgradeAccepted = 1;
						this.PannelliOff();
						this.PannelliMenuOff();
						this.ClearMenuLeftHover();
						this.ClearMenuTopHover();
						this.panel_MenuTopImpostazioni.Visible = true;
						this.PannelloImpostazioniLC();
						this.UpdateMenuTop();
						this.UpdateMenuLeft();
						this.ResetLevelConverter(1);
					}
					else
					{
						// Answering No leaves FWUpgradeAccepted unchanged, and because flagLogin
						// is already 0 the question is not asked again until the device is
						// removed.
						if (MessageBox.Show(new string(Module1.LanguageStrings[165]), SWName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
						{
							Module1.FWUpgradeAccepted = 1;
							this.PannelliOff();
							this.PannelliMenuOff();
							this.ClearMenuLeftHover();
							this.ClearMenuTopHover();
							this.panel_MenuTopImpostazioni.Visible = true;
							this.PannelloImpostazioniLC();
							this.UpdateMenuTop();
							this.UpdateMenuLeft();
							this.ResetLevelConverter(1);
						}
					}
				}
			}
		}
		/// <summary>
		/// Disables every device-dependent control whatever the device type, and shows the
		/// disconnected status text. Emptying strFWVer blocks CheckFWUpgrade until a new version
		/// string arrives, while setting flagLogin to 1 re-arms it.
		/// </summary>
		private void UIDeviceRemoved(int typeOfDeviceAttached)
		{
			this.button_MenuTopWMBusRicercaContatori.Enabled = false;
			this.button_MenuTopWMBusLetturaContatori.Enabled = false;
			this.button_MenuTopCMBusRicercaContatori.Enabled = false;
			this.button_MenuTopCMBusLettureImpianto.Enabled = false;
			this.button_NuovaLetturaStart.Enabled = false;
			this.btnStartRicercaContatori.Enabled = false;
			this.button_ImpostazioniLCAggiornaFW.Enabled = false;
			this.btnStartRicercaContatori.Enabled = false;
			this.btnStopRicercaContatori.Enabled = false;
			this.label_ImpostazioniStatoAggiornamento.Text = new string(Module1.LanguageStrings[169]);
			this.label_StatusLCConnect.Text = new string(Module1.LanguageStrings[170]);
			this.progressBar_Status.Value = 0;
			this.strFWVer = "";
			Module1.flagLogin = 1;
		}
		/// <summary>
		/// Type 2 enables the CMBus search and read buttons, firmware update and the reading start
		/// button. Type 4 enables only the WMBus search button. Type 3 and any other value enable
		/// nothing. The connected status label is set for every type.
		/// </summary>
		private void UIDeviceAttached(int typeOfDeviceAttached)
		{
			if (typeOfDeviceAttached == 2)
			{
				this.button_MenuTopCMBusRicercaContatori.Enabled = true;
				this.button_MenuTopCMBusLettureImpianto.Enabled = true;
				this.button_ImpostazioniLCAggiornaFW.Enabled = true;
				this.btnStartRicercaContatori.Enabled = true;
				this.btnStopRicercaContatori.Enabled = true;
				this.label_ImpostazioniStatoAggiornamento.Text = new string(Module1.LanguageStrings[172]);
				this.button_NuovaLetturaStart.Enabled = true;
			}
			else
			{
				if (typeOfDeviceAttached != 3)
				{
					if (typeOfDeviceAttached == 4)
					{
						this.button_MenuTopWMBusRicercaContatori.Enabled = true;
					}
				}
			}
			this.label_StatusLCConnect.Text = new string(Module1.LanguageStrings[171]);
		}
		/// <summary>
		/// Returns the meter setup form to its defaults: empty texts, primary id 1, addressing
		/// index 0, baudrate index 3 and the picture hidden.
		/// </summary>
		private void ClearSetupContatore()
		{
			this.textBox_SetupContatoriMatricola.Text = "";
			this.textBox_SetupContatoriNomeDispositivo.Text = "";
			this.textBox_SetupContatoriLabel1.Text = "";
			this.textBox_SetupContatoriLabel2.Text = "";
			this.textBox_SetupContatoriDataInstallazione.Text = "";
			this.numericUpDown_SetupContatoriIDPrimario.Value = 1;
			this.comboBox_SetupContatoriIndirizzamento.SelectedIndex = 0;
			this.comboBox_SetupContatoriBaudrate.SelectedIndex = 3;
			this.textBox_SetupContatoriCodiceCostruttore.Text = "";
			this.textBox_SetupContatoriVersione.Text = "";
			this.textBox_SetupContatoriGrandezza.Text = "";
			this.pictureBox_SetupContatoriImgContatore.Visible = false;
			this.label_SetupContatoriDettagli.Text = "-";
			this.label_SetupContatoriCostruttore.Text = "-";
			this.label_SetupContatoriModello.Text = "-";
		}
		private void ClearDataBlockDetails()
		{
			this.dataGridView_SetupContatoriDatablock.Rows.Clear();
			// "-1" follows the grid Tag convention that no row is selected.
			this.dataGridView_SetupContatoriDatablock.Tag = "-1";
			this.tableLayoutPanel_SetupContatoriDBInfo.Controls.Clear();
		}
		/// <summary>
		/// Trims the string and copies it into unmanaged memory as ANSI via
		/// Marshal.StringToHGlobalAnsi, returning a raw pointer. That block belongs to the caller
		/// and is released only by Marshal.FreeHGlobal. A null string throws at Trim.
		/// </summary>
		private unsafe sbyte* StringForSQL(string myString)
		{
			return (sbyte*)Marshal.StringToHGlobalAnsi(myString.Trim()).ToPointer();
		}
		/// <summary>
		/// A null device is ignored. A positive result from GetWMBusMeterFromDB means the meter
		/// exists, so it is updated; otherwise it is inserted. The N and D updates run in both
		/// cases, after the insert has created the row.
		/// </summary>
		private void SaveWMBusMeter(TWirelessDevice wirelessDevice)
		{
			if (wirelessDevice != null)
			{
				if (this.GetWMBusMeterFromDB(wirelessDevice) > 0)
				{
					this.UpdateWMBusMeterS(wirelessDevice);
				}
				else
				{
					this.InsertWMBusMeter(wirelessDevice);
				}
				this.UpdateWMBusMeterN(wirelessDevice);
				this.UpdateWMBusMeterD(wirelessDevice);
			}
		}
		/// <summary>
		/// Rebuilds the grid from SDevices, in its order (by serial number), which the row
		/// handlers rely on.
		/// </summary>
		private void FilldgContatorImpianto()
		{
			// Cleared first so that repeated calls do not duplicate rows.
			this.dgvListaContatoriImpianto.Rows.Clear();
			for (int i = 0; i < this.SDevices.Count; i++)
			{
				TWirelessDevice tWirelessDevice = (TWirelessDevice)this.SDevices.GetByIndex(i);
				// Value order must match the grid's column order: id, serial number, surname,
				// name, note, and a localized text for the last column.
				object[] values = new object[]
				{
					tWirelessDevice.getId(),
					tWirelessDevice.getSerialNumber(),
					tWirelessDevice.getCognome(),
					tWirelessDevice.getNome(),
					tWirelessDevice.getNote(),
					new string(Module1.LanguageStrings[265])
				};
				this.dgvListaContatoriImpianto.Rows.Add(values);
			}
		}
		private void linkLabel_ContactUs_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens the system's default mail handler with the link label's text as the recipient
			// address.
			Process.Start(string.Format("mailto:{0}", this.linkLabel_ContactUs.Text));
		}
		/// <summary>
		/// Aborts each of the eight worker threads that has been created and is still alive; null
		/// fields are skipped, so it can be called any number of times.
		/// </summary>
		private void KillAllThread()
		{
			if (this.ReadThread != null && this.ReadThread.IsAlive)
			{
				this.ReadThread.Abort();
			}
			if (this.ProgramThread != null && this.ProgramThread.IsAlive)
			{
				this.ProgramThread.Abort();
			}
			if (this.EraseThread != null && this.EraseThread.IsAlive)
			{
				this.EraseThread.Abort();
			}
			if (this.QueryThread != null && this.QueryThread.IsAlive)
			{
				this.QueryThread.Abort();
			}
			if (this.VerifyThread != null && this.VerifyThread.IsAlive)
			{
				this.VerifyThread.Abort();
			}
			if (this.ResetThread != null && this.ResetThread.IsAlive)
			{
				this.ResetThread.Abort();
			}
			if (this.SearchMeterThread != null && this.SearchMeterThread.IsAlive)
			{
				this.SearchMeterThread.Abort();
			}
			if (this.ReadoutMeterThread != null && this.ReadoutMeterThread.IsAlive)
			{
				this.ReadoutMeterThread.Abort();
			}
		}
		private void Form1_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Also stops the workers when the window is closed other than through the Esci button.
			this.KillAllThread();
		}
		/// <summary>
		/// Hides the Lettura, Impianto and Impostazioni strips one by one and shows the plant
		/// selection strip with the plant list.
		/// </summary>
		private void button_MenuPrincipaleLeftImpianto_Click(object sender, EventArgs e)
		{
			this.ClearMenuTopHover();
			this.ClearMenuLeftHover();
			this.PannelliOff();
			this.panel_MenuTopSelezionaLettura.Visible = false;
			this.panel_MenuTopImpianto.Visible = false;
			this.panel_MenuTopImpostazioni.Visible = false;
			this.panel_MenuTopSelezionaImpianto.Visible = true;
			this.PannelloListaImpianti();
			this.UpdateMenuTop();
			this.UpdateMenuLeft();
		}
		/// <summary>
		/// Shared by top-menu buttons: sender must be a Button. Enter sets image 1, leave sets
		/// image 0, and UpdateMenuTop then restores the mark on the current button.
		/// </summary>
		private void button_MenuTop_MouseEnter(object sender, EventArgs e)
		{
			Button button = (Button)sender;
			button.BackgroundImage = this.imageList_Background128_100.Images[1];
			this.UpdateMenuTop();
		}
		private void button_MenuTop_MouseLeave(object sender, EventArgs e)
		{
			Button button = (Button)sender;
			button.BackgroundImage = this.imageList_Background128_100.Images[0];
			this.UpdateMenuTop();
		}
		/// <summary>
		/// Opens the CMBus meter setup view together with its strip; PannelliMenuOff ensures no
		/// other strip stays visible.
		/// </summary>
		private void button_MenuTopImpiantoCMBus_Click(object sender, EventArgs e)
		{
			this.ClearMenuTopHover();
			this.PannelliOff();
			this.PannelliMenuOff();
			this.VisualizzaPannello_CMBusSetupContatori();
			this.panel_MenuTopCMBus.Visible = true;
			this.UpdateMenuTop();
		}
		/// <summary>
		/// WMBus counterpart: opens repeater setup first and shows the WMBus strip.
		/// </summary>
		private void button_MenuTopImpiantoWMBus_Click(object sender, EventArgs e)
		{
			this.ClearMenuTopHover();
			this.PannelliOff();
			this.PannelliMenuOff();
			this.VisualizzaPannello_WMBusSetupRepeater();
			this.panel_MenuTopWMBus.Visible = true;
			this.UpdateMenuTop();
		}
		/// <summary>
		/// The WMBus strip buttons swap only the content panel, leaving the strip shown.
		/// </summary>
		private void button_MenuTopWMBusSetupRepeater_Click(object sender, EventArgs e)
		{
			this.ClearMenuTopHover();
			this.PannelliOff();
			this.VisualizzaPannello_WMBusSetupRepeater();
			this.UpdateMenuTop();
		}
		private void button_MenuTopWMBusSetupContatori_Click(object sender, EventArgs e)
		{
			this.ClearMenuTopHover();
			this.PannelliOff();
			this.VisualizzaPannello_WMBusSetupContatori();
			this.UpdateMenuTop();
		}
	}
}
