// Stand-in for System.Windows.Interactivity.dll (Blend SDK behaviors), which no package source here serves.
// Only what DesignDoll uses: Behavior<T> (Behaviors/*.cs) and Interaction.Behaviors for attaching behaviors in XAML.
// Behavior and BehaviorCollection are Freezables, so ElementName bindings on a behavior resolve through the host element.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
	public abstract class Behavior : Freezable
	{
		private readonly Type associatedType;
		private DependencyObject associatedObject;

		internal Behavior(Type associatedType)
		{
			this.associatedType = associatedType;
		}

		protected DependencyObject AssociatedObject
		{
			get { return associatedObject; }
		}

		/// <summary>
		/// ホストに取り付けてから OnAttached を呼ぶ
		/// </summary>
		public void Attach(DependencyObject dependencyObject)
		{
			if (dependencyObject == associatedObject)
			{
				return;
			}
			if (associatedObject != null || !associatedType.IsInstanceOfType(dependencyObject))
			{
				throw new InvalidOperationException(GetType().Name + " cannot be attached to " + dependencyObject.GetType().Name + ".");
			}
			associatedObject = dependencyObject;
			OnAttached();
		}

		/// <summary>
		/// OnDetaching を呼んでからホストから外す
		/// </summary>
		public void Detach()
		{
			if (associatedObject == null)
			{
				return;
			}
			OnDetaching();
			associatedObject = null;
		}

		protected virtual void OnAttached()
		{
		}

		protected virtual void OnDetaching()
		{
		}

		protected override Freezable CreateInstanceCore()
		{
			return (Freezable)Activator.CreateInstance(GetType());
		}
	}

	public abstract class Behavior<T> : Behavior where T : DependencyObject
	{
		protected Behavior() : base(typeof(T))
		{
		}

		protected new T AssociatedObject
		{
			get { return (T)base.AssociatedObject; }
		}
	}

	public static class Interaction
	{
		// Registered under another name so that XAML goes through GetBehaviors (collection created on first get).
		private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(OnBehaviorsChanged));

		public static BehaviorCollection GetBehaviors(DependencyObject obj)
		{
			BehaviorCollection behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
			if (behaviors == null)
			{
				behaviors = new BehaviorCollection();
				obj.SetValue(BehaviorsProperty, behaviors);
			}
			return behaviors;
		}

		private static void OnBehaviorsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue != null)
			{
				((BehaviorCollection)e.OldValue).Detach();
			}
			if (e.NewValue != null)
			{
				((BehaviorCollection)e.NewValue).Attach(obj);
			}
		}
	}

	public sealed class BehaviorCollection : FreezableCollection<Behavior>
	{
		private readonly List<Behavior> attached = new List<Behavior>();
		private DependencyObject host;

		internal BehaviorCollection()
		{
			((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
		}

		internal void Attach(DependencyObject obj)
		{
			host = obj;
			OnCollectionChanged(this, null);
		}

		internal void Detach()
		{
			foreach (Behavior behavior in attached)
			{
				behavior.Detach();
			}
			attached.Clear();
			host = null;
		}

		/// <summary>
		/// 追加された項目を取り付け、外された項目を外す
		/// </summary>
		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (host == null)
			{
				return;
			}
			foreach (Behavior behavior in attached.FindAll(b => !Contains(b)))
			{
				behavior.Detach();
				attached.Remove(behavior);
			}
			foreach (Behavior behavior in this)
			{
				if (!attached.Contains(behavior))
				{
					behavior.Attach(host);
					attached.Add(behavior);
				}
			}
		}

		protected override Freezable CreateInstanceCore()
		{
			return new BehaviorCollection();
		}
	}
}
