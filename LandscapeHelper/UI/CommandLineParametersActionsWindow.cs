using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LandscapeHelper.UI
{
	/// <summary>
	/// The actions that command-line parameters ask the program to carry out, described for the user.
	/// </summary>
	public class CommandLineActions : List<string>
	{
	}

	/// <summary>
	/// Shows how far the program has gone through the actions asked on the command line.
	/// </summary>
	public class CommandLineParametersActionsWindow : Window
	{
		private readonly TextBlock _message = new TextBlock { Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap };
		private readonly ProgressBar _progress = new ProgressBar { Margin = new Thickness(10), Height = 18 };
		private readonly ListBox _actions = new ListBox { Margin = new Thickness(10) };
		private CommandLineActions _actionList;
		private int _actionCounter;

		public CommandLineParametersActionsWindow()
		{
			Title = "ProVal LS";
			Width = 420;
			// The width is fixed and the height follows the content, so the window grows as
			// actions are listed.
			SizeToContent = SizeToContent.Height;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			StackPanel panel = new StackPanel();
			panel.Children.Add(_actions);
			panel.Children.Add(_progress);
			panel.Children.Add(_message);
			Content = panel;
		}

		public CommandLineActions Actions
		{
			get { return _actionList; }
			set
			{
				_actionList = value;
				_actions.ItemsSource = value;
				// With Count as the maximum, ActionCounter n fills n of Count steps; a null list
				// gives a maximum of 0.
				_progress.Maximum = value == null ? 0 : value.Count;
			}
		}

		/// <summary>
		/// The number of actions done.
		/// </summary>
		public int ActionCounter
		{
			get { return _actionCounter; }
			set
			{
				_actionCounter = value;
				_progress.Value = value;
				// The counter is the number done, so n selects the nth action (index n - 1); 0, or
				// a number past the end of the list, leaves the selection as it was.
				if (value > 0 && value <= _actions.Items.Count)
					_actions.SelectedIndex = value - 1;
			}
		}

		public string Message
		{
			get { return _message.Text; }
			set { _message.Text = value; }
		}
	}
}
