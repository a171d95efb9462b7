/*
 * Pins down, through the ICommand interface, how RelayCommand and RelayCommand<T> run their
 * actions, answer CanExecute and raise CanExecuteChanged, and that EmptyCustomAttributeProvider
 * reports no attributes. Each test builds its own objects, so no state is shared and the tests
 * need no order.
 */
using System;
using System.Windows.Input;
using Win32Player.Common;
using Xunit;

namespace Win32Player.Common.Tests
{
    public class RelayCommandTests
    {
        [Fact]
        public void RelayCommand_RunsItsActionAndAnswersCanExecuteFromItsPredicate()
        {
            int runs = 0;
            // The lambda captures runs, so the count read afterwards is how often the action ran;
            // the parameter is ignored, whether it is null or a string.
            ICommand command = new RelayCommand(() => runs++);
            command.Execute(null);
            command.Execute("ignored");
            Assert.Equal(2, runs);
            // With no predicate given, CanExecute is expected to answer true.
            Assert.True(command.CanExecute(null));

            bool allowed = false;
            ICommand guarded = new RelayCommand(() => { }, () => allowed);
            Assert.False(guarded.CanExecute(null));
            // The predicate is read on each CanExecute call, not once at construction, so changing
            // the captured flag changes the next answer.
            allowed = true;
            Assert.True(guarded.CanExecute(null));
        }

        [Fact]
        public void RelayCommandOfT_ConvertsValueTypesAndPassesReferenceTypesThrough()
        {
            int received = 0;
            ICommand command = new RelayCommand<int>(value => received = value, value => value > 3);
            // The string "5" reaches the action as the int 5; the predicate likewise sees 5 > 3 as
            // true and 2 > 3 as false.
            command.Execute("5");
            Assert.Equal(5, received);
            Assert.True(command.CanExecute("5"));
            Assert.False(command.CanExecute("2"));

            // passed starts as a non-null object, so Assert.Null proves Execute(null) reached the
            // action with null.
            object passed = new object();
            ICommand byReference = new RelayCommand<string>(value => passed = value);
            byReference.Execute(null);
            Assert.Null(passed);
            byReference.Execute("text");
            Assert.Equal("text", passed);
        }

        [Fact]
        public void RelayCommandOfT_ThrowsForAMismatchedReferenceParameter()
        {
            ICommand command = new RelayCommand<string>(value => { }, value => true);
            // An int for a string parameter is not converted: CanExecute and Execute both throw.
            Assert.Throws<InvalidCastException>(() => command.CanExecute(42));
            Assert.Throws<InvalidCastException>(() => command.Execute(42));
        }

        [Fact]
        public void OnCanExecuteChanged_RaisesCanExecuteChangedOnBothCommands()
        {
            var plain = new RelayCommand(() => { });
            var typed = new RelayCommand<int>(value => { });
            object plainSender = null;
            object typedSender = null;
            // Recording the sender lets Assert.Same check that each command raises the event with
            // itself as sender.
            plain.CanExecuteChanged += (sender, e) => plainSender = sender;
            typed.CanExecuteChanged += (sender, e) => typedSender = sender;

            plain.OnCanExecuteChanged();
            typed.OnCanExecuteChanged();

            Assert.Same(plain, plainSender);
            Assert.Same(typed, typedSender);
        }

        [Fact]
        public void EmptyCustomAttributeProvider_ReportsNoAttributesWithANewArrayEachTime()
        {
            var provider = new EmptyCustomAttributeProvider();
            var first = provider.GetCustomAttributes(true);
            Assert.Empty(first);
            // Each call must return a new array, so no caller holds an array another caller was
            // given.
            Assert.NotSame(first, provider.GetCustomAttributes(true));
            Assert.Empty(provider.GetCustomAttributes(typeof(ObsoleteAttribute), false));
            Assert.False(provider.IsDefined(typeof(ObsoleteAttribute), false));
        }
    }
}
