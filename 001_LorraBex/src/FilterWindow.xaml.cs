/*
 * Dialog for editing a VID/PID filter. It opens showing the given values; OK raises FilterUpdated
 * with the text box contents, Cancel raises it with null arguments, and both then close the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LorraBex
{
    public partial class FilterWindow : Window
    {
        public FilterWindow(MainWindow m_window, string vid, string pid)
        {
            InitializeComponent();
            Owner = m_window;
            TextBoxPid.Text = pid;
            TextBoxVid.Text = vid;
        }

        public event FilterUpdateHandler FilterUpdated;

        public delegate void FilterUpdateHandler(object sender, FilterArgs e);

        private void OkButton_Click(object sender, EventArgs e)
        {
            FilterArgs result = new FilterArgs()
            {
                Vid = TextBoxVid.Text,
                Pid = TextBoxPid.Text
            };
            // FilterUpdated is invoked without a null check, so a handler must be subscribed
            // before either button is clicked. Handlers must also accept a null e, which Cancel
            // passes.
            FilterUpdated(this, result);
            Close();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            FilterUpdated(this, null);
            Close();
        }
    }
}
