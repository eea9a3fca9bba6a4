using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using CalBinding;
using Xunit;

namespace CalMAN.Tests
{
    public class CalBindingTests
    {
        class Node : INotifyPropertyChanged
        {
            PropertyChangedEventHandler _Handlers;
            public int HandlerCount { get; private set; }
            public event PropertyChangedEventHandler PropertyChanged
            {
                add { _Handlers += value; HandlerCount++; }
                remove { _Handlers -= value; HandlerCount--; }
            }
            object _Value; Node _Child;
            public object Value { get => _Value; set { _Value = value; _Handlers?.Invoke(this, new PropertyChangedEventArgs(nameof(Value))); } }
            public Node Child { get => _Child; set { _Child = value; _Handlers?.Invoke(this, new PropertyChangedEventArgs(nameof(Child))); } }
            public ObservableCollection<Node> Items { get; } = new ObservableCollection<Node>();
            public string ReadOnly => "x";
        }

        class Target : SimpleDependencyObject
        {
            public static readonly SimpleDependencyProperty LevelProperty = SimpleDependencyProperty.Register("Level", typeof(int), typeof(Target),
                (d, e) => ((Target)d).Changes.Add(e.OldValue + ">" + e.NewValue), (d, v) => Math.Max(0, Math.Min(10, (int)v)), 5);
            public static readonly SimpleDependencyProperty CountProperty = SimpleDependencyProperty.Register("Count", typeof(int), typeof(Target), null, null, null);
            public static readonly SimpleDependencyProperty ItemProperty = SimpleDependencyProperty.Register("Item", typeof(object), typeof(Target));
            public List<string> Changes = new List<string>(), Disposed = new List<string>();
            public int Level { get => (int)GetValue(LevelProperty); set => SetValue(LevelProperty, value); }
            public object Item { get => GetValue(ItemProperty); set => SetValue(ItemProperty, value); }
            protected override void DisposeManaged() => Disposed.Add("managed");
            protected override void DisposeNative() => Disposed.Add("native");
        }

        class Doubler : ISimpleValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (int)value * (int)parameter;
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => (int)value / (int)parameter;
        }

        [Fact]
        public void NestedPathFollowsChangesAndReplacedInnerObjects()
        {
            var root = new Node { Child = new Node { Child = new Node { Value = "a" } } };
            var target = new Target();
            target.SetBinding(Target.ItemProperty, new Binding("Child.Child.Value", root));
            Assert.Equal("a", target.Item);

            root.Child.Child.Value = "b";
            Assert.Equal("b", target.Item);

            var oldInner = root.Child;
            root.Child = new Node { Child = new Node { Value = "c" } };
            Assert.Equal("c", target.Item);
            Assert.Equal(0, oldInner.HandlerCount);
            Assert.Equal(0, oldInner.Child.HandlerCount);
            oldInner.Child.Value = "stale";
            Assert.Equal("c", target.Item);

            root.Child = null;
            Assert.Null(target.Item);
        }

        [Fact]
        public void IndexedPathFollowsTheCollection()
        {
            var root = new Node();
            var target = new Target();
            BindingOperations.SetBinding(target, Target.ItemProperty, new Binding("Items[1].Value") { Source = root });
            Assert.Null(target.Item);
            root.Items.Add(new Node { Value = 1 });
            root.Items.Add(new Node { Value = 2 });
            Assert.Equal(2, target.Item);
            root.Items[1] = new Node { Value = 3 };
            Assert.Equal(3, target.Item);
            root.Items[1].Value = 4;
            Assert.Equal(4, target.Item);
        }

        [Fact]
        public void DefaultCoerceAndChangeCallback()
        {
            var target = new Target();
            Assert.Equal(5, target.Level);
            Assert.Equal(0, (int)target.GetValue(Target.CountProperty));

            var raised = new List<string>();
            target.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            target.Level = 20;
            Assert.Equal(10, target.Level);
            target.Level = 10;
            target.Level = -3;
            Assert.Equal(0, target.Level);
            Assert.Equal(new[] { "5>10", "10>0" }, target.Changes);
            Assert.Equal(new[] { "Level", "Level" }, raised);
        }

        [Fact]
        public void ConverterAndSetOnTargetFlowBackToSource()
        {
            var source = new Node { Value = 2 };
            var target = new Target();
            target.SetBinding(Target.LevelProperty, new Binding("Value", source) { Converter = new Doubler(), ConverterParameter = 2 });
            Assert.Equal(4, target.Level);
            target.Level = 8;
            Assert.Equal(4, source.Value);

            var readOnly = new Node();
            target.SetBinding(Target.ItemProperty, new Binding("ReadOnly", readOnly));
            target.Item = "y";
            Assert.Equal("x", readOnly.ReadOnly);
        }

        [Fact]
        public void ClearBindingAndDisposeDetach()
        {
            var source = new Node { Value = 3 };
            var target = new Target();
            target.SetBinding(Target.LevelProperty, new Binding("Value", source));
            Assert.Equal(1, source.HandlerCount);
            target.ClearBinding(Target.LevelProperty);
            Assert.Equal(0, source.HandlerCount);
            source.Value = 7;
            Assert.Equal(3, target.Level);

            target.SetBinding(Target.LevelProperty, new Binding("Value", source));
            Assert.Equal(7, target.Level);
            target.Dispose();
            target.Dispose();
            Assert.Equal(0, source.HandlerCount);
            source.Value = 9;
            Assert.Equal(7, target.Level);
            Assert.Equal(new[] { "managed", "native" }, target.Disposed);
        }
    }
}
