/*
 * Code-behind for a user control whose club-type combo box stores the chosen club type in the
 * workspace as the club type for the next recording.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Common;
using TelnoRen.Model.System;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Present.GUI.UserControls
{
	public partial class ArmControl : UserControl
	{
		public ArmControl()
		{
			this.InitializeComponent();
			this.Loaded += new RoutedEventHandler(ArmControl_Loaded);
		}

		private void ClubTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Uses the first newly selected item, which must be a string parsable as a
			// ClubTypeEnum. A selection change that adds no item leaves AddedItems empty and makes
			// this index throw.
			string s = (string)e.AddedItems[0];
			ClubTypeEnum tp = (ClubTypeEnum)StringEnum.Parse(typeof(ClubTypeEnum), s);
            SystemModel.Instance.State.Workspace.RecordClubType = tp;
		}

		private void ArmControl_Loaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
