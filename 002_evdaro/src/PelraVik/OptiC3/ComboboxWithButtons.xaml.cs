/*
 * Wraps a ComboBox with left and right buttons that step the selection backward or forward through
 * its items. SelectedItem and ItemsSource are dependency properties that mirror the inner
 * ComboBox. A value set through a binding reaches OnItemControlChanged, which calls the CLR setter
 * to push it into the ComboBox and raise PropertyChanged. Picks made in the ComboBox flow back
 * through ComboBox_SelectionChanged into SelectedItem and out through the SelectionChanged event.
 */
using evdaro.Assorted;
using evdaro.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PelraVik.OptiC3
{
	/// <summary>
	/// Interaction logic for ComboboxWithButtons.xaml
	/// </summary>
	public partial class ComboboxWithButtons : UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public ComboboxWithButtons()
		{
			InitializeComponent();
		}

		private void UserControl_Initialized(object sender, EventArgs e)
		{
			// Makes bindings declared on the inner ComboBox resolve against this control's
			// properties.
			ComboBox.DataContext = this;
		}

		private void LeftButton_Click(object sender, RoutedEventArgs e)
		{
			NextItem(false);
		}

		private void RightButton_Click(object sender, RoutedEventArgs e)
		{
			NextItem(true);
		}

		private void NextItem(bool next)
		{
			// The cast yields null when the source does not implement IEnumerable<object>, such as
			// a non-generic collection.
			var c = ComboBox.ItemsSource as IEnumerable<object>;

			var item = c.NextOrPreviousPrimitive(ComboBox.SelectedItem, next, false);

			ComboBox.SelectedItem = item;
		}

		public static readonly DependencyProperty SelectedItemProperty =
		DependencyProperty.Register("SelectedItem", typeof(object), typeof(ComboboxWithButtons),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnItemControlChanged));

		public object SelectedItem
		{
			get => GetValue(SelectedItemProperty);
			set
			{
				// When OnItemControlChanged sets the same value again, WPF raises no second change
				// callback, because it calls the callback only when the value differs, so the
				// setter and callback do not loop.
				SetValue(SelectedItemProperty, value);
				ComboBox.SelectedItem = value;
				OnPropertyChanged(nameof(SelectedItem));
			}
		}

		public static readonly DependencyProperty ItemsSourceProperty =
		DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ComboboxWithButtons),
			new FrameworkPropertyMetadata(null, OnItemControlChanged));

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set
			{
				SetValue (ItemsSourceProperty, value);
				ComboBox.ItemsSource = value;
				OnPropertyChanged(nameof(ItemsSource));
			}
		}
		
		private static void OnItemControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (ComboboxWithButtons)d;

			if (e.Property == SelectedItemProperty)
			{
				control.SelectedItem = e.NewValue;
			}
			else if (e.Property == ItemsSourceProperty)
			{
				control.ItemsSource = e.NewValue as IEnumerable;
			}
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		
		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SelectedItem = ComboBox.SelectedItem;
			SelectionChanged.OnEvent(this, e);
		}
	}
}
