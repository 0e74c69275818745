// Stand-in for AvalonDock 1.x (docking panes): the panes are tabs of the DocumentPane, with no floating or drag-docking; the layout file lists the open panes by Name.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace AvalonDock
{
	public class DocumentPane : TabControl
	{
	}

	public class DeserializationCallbackEventArgs : EventArgs
	{
		public DeserializationCallbackEventArgs(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public DockableContent Content { get; set; }
	}

	public class DockingManager : ContentControl
	{
		/// <summary>
		/// Creates the pane for each name RestoreLayout reads.
		/// </summary>
		public EventHandler<DeserializationCallbackEventArgs> DeserializationCallback { get; set; }

		public IEnumerable<Window> FloatingWindows
		{
			get { return new Window[0]; }
		}

		public IEnumerable<DockableContent> DockableContents
		{
			get { return Pane == null ? new DockableContent[0] : Pane.Items.OfType<TabItem>().Select(a => a.Content).OfType<DockableContent>().ToArray(); }
		}

		internal DocumentPane Pane
		{
			get { return Content as DocumentPane; }
		}

		public void SaveLayout(string filename)
		{
			new XElement("Layout", DockableContents.Select(a => new XElement("Pane", new XAttribute("Name", a.Name)))).Save(filename);
		}

		/// <summary>
		/// Closes the open panes and opens those the file names, each made by DeserializationCallback; a
		/// missing or unreadable file or a failing callback throws.
		/// </summary>
		public void RestoreLayout(string filename)
		{
			var names = XElement.Load(filename).Elements("Pane").Select(a => (string)a.Attribute("Name")).ToList();
			foreach (var open in DockableContents)
				open.Close(true);
			foreach (var name in names)
			{
				var args = new DeserializationCallbackEventArgs(name);
				DeserializationCallback?.Invoke(this, args);
				args.Content?.Show(this);
			}
		}
	}

	public class DockableContent : ContentControl
	{
		TabItem tab;

		public string Title { get; set; }

		public event CancelEventHandler Closing;

		/// <summary>
		/// Shows the pane as a tab of the manager's DocumentPane and selects it.
		/// </summary>
		public void Show(DockingManager manager)
		{
			if (tab == null)
			{
				tab = new TabItem { Header = Title ?? Name, Content = this };
				manager.Pane.Items.Add(tab);
			}
			tab.IsSelected = true;
		}

		/// <summary>
		/// Raises Closing, which may cancel unless force is set, and removes the pane; true when it closed.
		/// </summary>
		public bool Close(bool force)
		{
			var args = new CancelEventArgs();
			Closing?.Invoke(this, args);
			if (args.Cancel && !force)
				return false;
			(tab?.Parent as ItemsControl)?.Items.Remove(tab);
			if (tab != null)
				tab.Content = null;
			tab = null;
			return true;
		}
	}
}
