using System;
using System.Collections.Generic;
using GarraLia.Common.ViewModel;
using Xunit;

namespace GarraLia.Common.Tests
{
    public class ViewModelCoreTests
    {
        class Model
        {
            public int State { get; set; }
        }

        class TestViewModel : ViewModelCore
        {
            public readonly List<string> Raised = new List<string>();
            private string _name;
            private int _size;
            public readonly Model Item = new Model();

            public TestViewModel()
            {
                PropertyChanged += (s, e) => Raised.Add(e.PropertyName);
            }

            public string Name
            {
                get { return _name; }
                set { SetProperty(ref _name, value); }
            }

            public bool SetSize(int value) => SetProperty(ref _size, value, "Size", "Label");

            public int State
            {
                get { return Item.State; }
                set { SetProperty(Item, i => i.State, value, () => IsIdle); }
            }

            public bool IsIdle => Item.State == 0;
        }

        [Fact]
        public void SetProperty_RaisesOnlyOnChange_ForCallerOrGivenNames()
        {
            var vm = new TestViewModel();

            vm.Name = "a";
            vm.Name = "a";
            Assert.True(vm.SetSize(3));
            Assert.False(vm.SetSize(3));

            Assert.Equal(new[] { "Name", "Size", "Label" }, vm.Raised);
        }

        [Fact]
        public void SetProperty_OnModel_StoresValueAndRaisesCallerAndDependent()
        {
            var vm = new TestViewModel();

            vm.State = 2;
            vm.State = 2;

            Assert.Equal(2, vm.Item.State);
            Assert.Equal(new[] { "State", "IsIdle" }, vm.Raised);
        }
    }
}
