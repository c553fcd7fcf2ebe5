using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace JaldeNia.UI
{
	/// <summary>
	/// Provides common control helper functions.
	/// </summary>
	internal static class CommonControlHelpers
	{
		/// <summary>
		/// Removes any invalid key press characters from a numeric textbox.
		/// </summary>
		/// <param name="args">The <see cref="System.Windows.Forms.KeyPressEventArgs"/> for a key press.</param>
		/// <param name="existingControlText">The existing text in the control to check for decimal points when <paramref name="allowDecimalPoint"/> is true.</param>
		/// <param name="allowDecimalPoint">Whether to allow decimal point and comma characters.</param>
		public static void FilterInvalidNumericControlKeypresses( KeyPressEventArgs args, string existingControlText, bool allowDecimalPoint = false )
		{
			// Full stop, comma and the Arabic decimal separator are all treated as a decimal
			// point, so a user can type whichever key their layout gives them.
			var periodLikeCharacters = new char[] { '.', ',', '٫' };

			// Control characters such as backspace must pass through, or editing inside the field
			// would stop working.
			if( char.IsControl( args.KeyChar ) || char.IsDigit( args.KeyChar ) )
				return;

			if( Array.IndexOf( periodLikeCharacters, args.KeyChar ) >= 0 )
			{
				if( !allowDecimalPoint )
				{
					args.Handled = true;
					return;
				}

				// Only one decimal point is allowed. Any of the period-like characters already in
				// the text counts, not just the one being typed.
				if( existingControlText.IndexOfAny( periodLikeCharacters ) >= 0 )
				{
					args.Handled = true;
					return;
				}

				// The keystroke is rewritten to the culture's separator so the text can later be
				// parsed in the current culture. Separators longer than one character can't fit in
				// a single KeyChar, so those keystrokes are left as typed.
				if( CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.Length == 1 )
				{
					if( CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator != args.KeyChar.ToString() )
						args.KeyChar = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
				}
				return;
			}

			// Eat any invalid keypress characters.
			args.Handled = true;
		}

		/// <summary>
		/// Sets up a <see cref="LinkLabel"/> so that the text is rendered with the instances of the specified base URLs as hyperlinks.
		/// </summary>
		/// <param name="linkLabel">The <see cref="LinkLabel"/> control to set up.</param>
		/// <param name="baseUrls">
		/// An array of the base URLs to use as hyperlinks when they are found in the text of the control.
		/// May not be null or empty, and each base URL must be at least 2 characters long.
		/// </param>
		/// <param name="protocol">The protocol of the url (e.g. http or https) to use if the actual base link does not include it.</param>
		/// <remarks>
		/// If the base URL ends with a slash, the link will not include that slash.
		/// So "www.site.example/" will link to "http://www.site.example" instead of "http://www.site.example/".
		/// If the base URL is immediately followed by characters that are commonly valid for a URL (e.g. slashes and letters/digits), and not
		/// a period, comma, or exclamation mark, then that path will be included in the hyperlink, otherwise only the base URL will be. So
		/// "www.site.example." will link to "http://www.site.example" and "www.site.example/0260" will link to
		/// "http://www.site.example/0260."
		/// </remarks>
		public static void SetLinkLabelHyperlinks( LinkLabel linkLabel, string[] baseUrls, string protocol = "http" )
		{
			if( linkLabel == null )
				throw new ArgumentNullException( "linkLabel" );
			if( baseUrls == null )
				throw new ArgumentNullException( "baseUrls" );
			if( baseUrls.Length == 0 )
				throw new ArgumentOutOfRangeException( "baseUrls" );

			string text = linkLabel.Text;
			// Links from an earlier call are cleared first, so calling this again after the text
			// changes doesn't leave links at stale positions.
			if( linkLabel.Links.Count > 0 )
				linkLabel.Links.Clear();

			if( String.IsNullOrEmpty( text ) )
				return;

			const string HttpScheme = "http://";
			const string HttpsScheme = "https://";

			// This matches as many consecutive directory paths as valid for a URL, i.e. it avoids things like
			// /test.test? and /this/is/a/test. by not allowing a path group to end with those characters that
			// a URL can contain but wouldn't be commonly terminated with in the last instance.
			var pathRegEx = new Regex( @"(?:\/(?:([\w\d\?\-=#:%@&;.])+))*(?<![.,?!-])", RegexOptions.Compiled );

			foreach( string sourceUrl in baseUrls )
			{
				// Null entries and entries shorter than 2 characters are skipped rather than
				// rejected. A single-character URL would be reduced to an empty string once its
				// trailing slash is removed.
				if( sourceUrl == null ) continue;
				// Skip base URLs that are too short to be used.
				if( sourceUrl.Length < 2 ) continue;

				string baseUrl = sourceUrl;
				// Removing the trailing slash lets the path regex below match a path that starts
				// with that slash.
				if( baseUrl[baseUrl.Length - 1] == '/' )
					baseUrl = baseUrl.Remove( baseUrl.Length - 1 );

				int index = 0;
				int start;
				// The search starts again after each match and its path, so overlapping hits of
				// the same base URL are never linked twice. A hit that overlaps a link of another
				// base URL is skipped, since a LinkLabel can't hold overlapping links.
				while( ( start = text.IndexOf( baseUrl, index ) ) >= 0 )
				{
					// The match must begin exactly at the end of the base URL, and the Index check
					// below enforces this. The regex can match an empty string, so Success alone
					// doesn't mean a path follows.
					Match path = pathRegEx.Match( text, start + baseUrl.Length );
					string fullUrl = String.Empty;
					if( baseUrl.StartsWith( HttpScheme ) || baseUrl.StartsWith( HttpsScheme ) )
						fullUrl = baseUrl;
					else
						fullUrl = protocol + "://" + baseUrl;

					// Length to highlight.
					int length = baseUrl.Length;

					// Move the index to the end of the base URL.
					index = start + baseUrl.Length;

					// If a path immediately follows the base URL, use it in the URL.
					if( path.Success && path.Index == start + baseUrl.Length && path.Value.Length > 0 )
					{
						fullUrl += path.Value;
						length += path.Value.Length;
						index += path.Value.Length;
					}

					// Setup the link.
					string preUrl = text.Substring( 0, start );
					if( preUrl.EndsWith( HttpScheme ) )
					{
						start -= HttpScheme.Length;
						length += HttpScheme.Length;
					}
					else if( preUrl.EndsWith( HttpsScheme ) )
					{
						start -= HttpsScheme.Length;
						length += HttpsScheme.Length;
					}
					if( linkLabel.Links.Cast< LinkLabel.Link >().Any( link => start < link.Start + link.Length && link.Start < start + length ) )
						continue;
					linkLabel.Links.Add( start, length, fullUrl );
				}
			}
		}

		/// <summary>
		/// Sets a textbox so that it focusable but not editable.
		/// </summary>
		/// <param name="textBox">The textbox to modify.</param>
		public static void SetTextboxReadonly( TextBoxBase textBox )
		{
			if( textBox == null )
				throw new ArgumentNullException( "textBox" );

			// When the box is not already read-only, its colour is captured before ReadOnly is set
			// and put back afterwards, so it looks unchanged. Setting ReadOnly alone would
			// normally grey it out.
			var originalBackgroundColor = textBox.BackColor;
			if( textBox.ReadOnly )
				textBox.BackColor = SystemColors.Window;
			else
			{
				textBox.ReadOnly = true;
				textBox.BackColor = originalBackgroundColor;
			}
		}

		/// <summary>
		/// Copies the text in the specified textbox to the clipboard (or nothing if no text is present).
		/// </summary>
		/// <param name="textBox">The textbox to copy the text from.</param>
		public static void CopyTextboxContents( TextBoxBase textBox )
		{
			if( textBox == null )
				throw new ArgumentNullException( "textBox" );

			if( textBox.Text.Length > 0 )
			{
				// The user's selection is saved and restored so that the select-all needed for
				// copying is not visible afterwards.
				var selectionStart = textBox.SelectionStart;
				var selectionLength = textBox.SelectionLength;

				textBox.SelectAll();
				textBox.Copy();

				textBox.SelectionStart = selectionStart;
				textBox.SelectionLength = selectionLength;
			}
		}

		/// <summary>
		/// Ask the user to select one or more files from the file system.
		/// </summary>
		/// <param name="openFileDialog">The dialog instance to show for the user to make their selection.</param>
		/// <param name="dialogTitle">The title of the dialog box.</param>
		/// <param name="dialogueFilter">The filter for the dialog box's file list.</param>
		/// <param name="selectedFilesAction">The action to perform with the selected list of paths if the user selects a file or files and confirms the dialogue.</param>
		/// <param name="multiSelect">Whether the user can select more than one item.</param>
		/// <param name="dereferenceLinks">Whether to dereference shortcuts.</param>
		public static void SelectFiles( OpenFileDialog openFileDialog, string dialogTitle, string dialogueFilter, Action< List< string > > selectedFilesAction, bool multiSelect, bool dereferenceLinks = true )
		{
			openFileDialog.Title = dialogTitle;
			openFileDialog.CheckFileExists = true;
			openFileDialog.CheckPathExists = true;
			openFileDialog.Filter = dialogueFilter;
			openFileDialog.DereferenceLinks = dereferenceLinks;
			openFileDialog.Multiselect = multiSelect;
			// The file name is cleared so a previous selection isn't offered again when the same
			// dialog instance is reused.
			openFileDialog.FileName = String.Empty;

			var result = openFileDialog.ShowDialog();
			if( result == DialogResult.OK )
			{
				// The action runs only when the user confirms with OK. Cancelling invokes nothing.
				selectedFilesAction( openFileDialog.FileNames.ToList() );
			}
		}

		/// <summary>
		/// Set the specified status bar panel's text and border sides (depending on whether it is the last panel on the status bar) to the specified values, or just to empty if those are null.
		/// </summary>
		/// <param name="statusPanel">The status panel of a <see cref="StatusStrip"/> to update.</param>
		/// <param name="statusBar">The status bar that contains the specified status panel.</param>
		/// <param name="text">The text to use.</param>
		public static void SetStatusBarPanelText(ToolStripStatusLabel statusPanel, StatusStrip statusBar, string text)
		{
			if( statusBar == null ) return;
			if( statusPanel == null ) return;

			// Check that the status panel is actually found in the status bar's Items collection.
			int index = statusBar.Items.IndexOf( statusPanel );
			// A panel that is not on the given status bar is left untouched, including its text.
			if( index < 0 ) return;

			// As long as the text is not null, set it.
			statusPanel.Text = text ?? string.Empty;

			// Determine whether the specified panel is actually the last panel in the Items collection.
			if( index < statusBar.Items.Count - 1 )
			{
				// Set it to show the right border if there is text for it, otherwise don't bother.
				statusPanel.BorderSides = statusPanel.Text == string.Empty ? ToolStripStatusLabelBorderSides.None : ToolStripStatusLabelBorderSides.Right;
			}
			else
			{
				// In this case the panel is the last in the collection, and apparently it doesn't show the border sides
				// even if they are marked, so we won't bother either way.
				statusPanel.BorderSides = ToolStripStatusLabelBorderSides.None;
			}
		}
	}
}
