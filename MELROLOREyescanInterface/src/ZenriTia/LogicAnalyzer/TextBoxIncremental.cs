using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZenriTia.LogicAnalyzer
{
	/// <summary>
	/// This is a TextBox ui that adds the ability to delay Text changed events
	/// </summary>
	public class TextBoxIncremental : TextBox
	{
		#region Private Fields

		DispatcherTimer incrementalEventDelayTimer;

		#endregion Private Fields

		#region Constructors
		/// <summary>
		/// Initializes the delayTimer
		/// </summary>
		public TextBoxIncremental()
		{
			// The interval starts at the property default of 500 ms. Later changes arrive through
			// OnIncrementalEventTimeDelayChanged.
			incrementalEventDelayTimer = new System.Windows.Threading.DispatcherTimer();

			incrementalEventDelayTimer.Interval = IncrementalEventTimeDelay.TimeSpan;
			incrementalEventDelayTimer.Tick += new EventHandler(OnSeachEventDelayTimerTick);
		}

		#endregion Constructors

		/// <summary>
		/// One-shot: the timer is stopped before raising, so each burst of typing raises a single
		/// event.
		/// </summary>
		private void OnSeachEventDelayTimerTick(object o, EventArgs e)
		{
			incrementalEventDelayTimer.Stop();
			RaiseIncrementalEvent();
		}

		/// <summary>
		/// Handle a change to the SearchDelay property by
		/// storing the new value in the delayTimer
		/// </summary>
		/// <param name="o">Depencency object on which the property has changed</param>
		/// <param name="e">Event arguments</param>
		private static void OnIncrementalEventTimeDelayChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			TextBoxIncremental i = o as TextBoxIncremental;
			if (i != null)
			{
				// Assumes a finite Duration. Reading TimeSpan on Duration.Automatic or Forever
				// throws.
				i.incrementalEventDelayTimer.Interval = ((Duration)e.NewValue).TimeSpan;
				// Stopping cancels any pending raise that was timed with the old interval.
				i.incrementalEventDelayTimer.Stop();
			}
		}

		#region Dependency Properties

		public static DependencyProperty IncrementalModeProperty =
		    DependencyProperty.Register("IncrementalMode", typeof(IncrementalMode), typeof(TextBoxIncremental),
			new PropertyMetadata(IncrementalMode.Instant));

		private static DependencyPropertyKey HasTextPropertyKey =
		    DependencyProperty.RegisterReadOnly("HasText", typeof(bool), typeof(TextBoxIncremental),
			new PropertyMetadata());

		public static DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

		public static DependencyProperty IncrementalEventTimeDelayProperty = DependencyProperty.Register("IncrementalEventTimeDelay",
			typeof(Duration),
			typeof(TextBoxIncremental),
			new FrameworkPropertyMetadata(
				new Duration(TimeSpan.FromMilliseconds(500)),
				new PropertyChangedCallback(OnIncrementalEventTimeDelayChanged)));

		#endregion Dependency Properties

		/// <summary>
		/// Updates HasText and, if IncrementalMode is Instant (default),
		/// restarts the delayTimer so the event is raised after the delay.
		/// </summary>
		/// <param name="e">Event arguments</param>
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			// HasText is false only for empty text, so whitespace still counts as text.
			HasText = Text.Length != 0;

			if (IncrementalMode == IncrementalMode.Instant)
			{
				// Stopping then starting restarts the countdown, so the event fires 500 ms (by
				// default) after the last keystroke, not the first.
				incrementalEventDelayTimer.Stop();
				incrementalEventDelayTimer.Start();
			}
		}

		/// <summary>
		/// Raises the event when Enter or Return is pressed if the IncrementalMode
		/// is Delayed. Escape clears the Text if the IncrementalMode is Instant.
		/// </summary>
		/// <param name="e">Event arguments</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Escape clears the text, which itself goes through OnTextChanged and schedules an
			// event. The key is not passed to the base class.
			if (e.Key == Key.Escape && IncrementalMode == IncrementalMode.Instant)
			{
				Text = "";
				return;
			}
			// In Delayed mode Return raises the event at once and is swallowed. In Instant mode it
			// falls through to normal TextBox handling.
			if (e.Key == Key.Return || e.Key == Key.Return)
			{
				if (IncrementalMode == IncrementalMode.Delayed)
				{
					RaiseIncrementalEvent();
					return;
				}
			}

			base.OnKeyDown(e);
		}

		#region Events

		/// <summary>
		/// Initializes a new, empty DoIncremental routed event.
		/// </summary>
		public static readonly RoutedEvent IncrementalEvent =
		    EventManager.RegisterRoutedEvent("DoIncremental", RoutingStrategy.Bubble,
			typeof(RoutedEventHandler), typeof(TextBoxIncremental));

		/// <summary>
		/// Raises the DoIncremental routed event.
		/// </summary>
		private void RaiseIncrementalEvent()
		{
			// Routed with Bubble strategy, so ancestors can handle DoIncremental without
			// subscribing to this control.
			RoutedEventArgs e = new RoutedEventArgs(TextBoxIncremental.IncrementalEvent);
			RaiseEvent(e);
		}

		/// <summary>
		/// Add / Remove DoIncremental routed event handler
		/// </summary>
		public event RoutedEventHandler DoIncremental
		{
			add { AddHandler(TextBoxIncremental.IncrementalEvent, value); }
			remove { RemoveHandler(TextBoxIncremental.IncrementalEvent, value); }
		}
		#endregion Events

		#region Properties

		/// <summary>
		/// IncrementalMode Dependency Property
		/// </summary>
		public IncrementalMode IncrementalMode
		{
			get { return (IncrementalMode)GetValue(IncrementalModeProperty); }
			set { SetValue(TextBoxIncremental.IncrementalModeProperty, value); }
		}

		/// <summary>
		/// HasText Dependency Property - read only
		/// </summary>
		public bool HasText
		{
			get { return (bool)GetValue(HasTextProperty); }
			// The setter is private and uses the key, so only this class can change the read-only
			// HasText.
			private set { SetValue(HasTextPropertyKey, value); }
		}

		/// <summary>
		/// IncrementalEventTimeDelay Dependency Property
		/// </summary>
		public Duration IncrementalEventTimeDelay
		{
			get { return (Duration)GetValue(IncrementalEventTimeDelayProperty); }
			set { SetValue(IncrementalEventTimeDelayProperty, value); }
		}
		#endregion Properties
	}
}
