using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace JaldeNia.UI
{
	/// <summary>
	/// Provides methods to save and restore the enabled state of a ContainerControl's controls.
	/// </summary>
	internal static class ControlEnabledStates
	{
		/// <summary>
		/// Saves the enabled states of the specified control's immediate children in a dictionary
		/// for later retrieval using <see cref="RestoreContainerControlEnabledStates"/>.
		/// </summary>
		/// <param name="ctl">The control to save the enabled states of.</param>
		/// <returns>A dictionary mapping a control names to its enabled state.</returns>
		public static Dictionary< string, bool > SaveContainerControlEnabledStates( ContainerControl ctl )
		{
			// Names are compared without regard to case, which matches the skip-name set in
			// DisableContainerControls. Controls whose names differ only in case share one entry,
			// and the last one stored wins.
			var states = new Dictionary< string, bool >( System.StringComparer.OrdinalIgnoreCase );
			// Only immediate children are recorded, not nested ones. Children with an empty Name
			// all share one entry.
			foreach( Control child in ctl.Controls )
			{
				AddControlEnableStates( child, states );
			}
			return states;
		}

		/// <summary>
		/// Adds the enabled state of the specified control to the specified map.
		/// </summary>
		/// <param name="ctl">The control to save the enabled state of.</param>
		/// <param name="states">The dictionary to add the result into.</param>
		private static void AddControlEnableStates( Control ctl, Dictionary< string, bool > states )
		{
			if( states == null ) return;

			// The indexer overwrites instead of adding, so duplicate names don't throw.
			states[ ctl.Name ] = ctl.Enabled;
		}

		/// <summary>
		/// Restores the enabled states of the children of the specified control from the specified map.
		/// </summary>
		/// <param name="ctl">The control whose child's states will be changed.</param>
		/// <param name="enabledStates">A map mapping control names to enabled states.</param>
		public static void RestoreContainerControlEnabledStates( ContainerControl ctl, Dictionary< string, bool > enabledStates )
		{
			// A null map restores nothing. It is not treated as an error.
			if( enabledStates == null ) return;

			foreach( Control child in ctl.Controls )
			{
				RestoreControlEnableStates( child, enabledStates );
			}
		}

		/// <summary>
		/// Restores the enabled state of the specified control from the specified map.
		/// </summary>
		/// <param name="ctl">The control whose state will be changed.</param>
		/// <param name="enabledStates">A map mapping control names to enabled states.</param>
		private static void RestoreControlEnableStates( Control ctl, Dictionary< string, bool > enabledStates )
		{
			bool enabled;
			// Controls with no saved entry, such as ones added after saving, keep their current
			// state.
			if( enabledStates.TryGetValue( ctl.Name, out enabled ) )
				ctl.Enabled = enabled;
		}

		/// <summary>
		/// Disables the immediate children of the specified container control except for control names
		/// specified in the array (which may be null).
		/// </summary>
		/// <param name="ctl">The container control whose children to disable.</param>
		/// <param name="skipControlNames">Names of child controls to ignore (null to not ignore any controls).</param>
		public static void DisableContainerControls( ContainerControl ctl, string[] skipControlNames )
		{
			// Case-insensitive matching keeps the skip names consistent with the keys used when
			// saving states. Add ignores duplicate names.
			var skipEntries = new HashSet< string >( StringComparer.OrdinalIgnoreCase );
			if( skipControlNames != null )
			{
				foreach( string item in skipControlNames )
				{
					skipEntries.Add( item );
				}
			}

			// Only immediate children are disabled. Their own children follow the parent's
			// disabled state through Windows Forms rather than having their own Enabled flag
			// changed.
			foreach( Control child in ctl.Controls )
			{
				DisableControls( child, skipEntries );
			}
		}

		/// <summary>
		/// Disables the specified control.
		/// </summary>
		/// <param name="ctl">The control to disable (if not in the specified set).</param>
		/// <param name="skipControls">Names of controls that are not to be disabled.</param>
		private static void DisableControls( Control ctl, HashSet< string > skipControls )
		{
			if( skipControls == null ) return;

			if( !skipControls.Contains( ctl.Name ) )
				ctl.Enabled = false;
		}
	}
}
