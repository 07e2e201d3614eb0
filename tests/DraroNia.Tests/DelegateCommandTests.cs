/*
 * Checks that DelegateCommand consults its predicate in CanExecute and passes the parameter to its
 * action in Execute.
 */
using System;
using Xunit;

namespace DraroNia.Tests
{
    public class DelegateCommandTests
    {
        [Fact]
        public void PredicateDecidesAndExecuteHandsOnTheParameter()
        {
            object received = null;
            // With no predicate, CanExecute accepts any parameter.
            DelegateCommand always = new DelegateCommand(parameter => received = parameter);
            DelegateCommand onlyApply = new DelegateCommand(parameter => { }, parameter => "Apply".Equals(parameter));

            Assert.True(always.CanExecute("Cancel"));
            Assert.True(onlyApply.CanExecute("Apply"));
            Assert.False(onlyApply.CanExecute("Cancel"));

            always.Execute("Cinema");
            Assert.Equal("Cinema", received);
        }
    }
}
