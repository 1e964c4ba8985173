/*
 * Checks that the shared LicensingLogic.Instance answers ProcessCode with InternalError while no
 * OnProcessCode handler is attached. Once a handler is attached, it answers with that handler's
 * result and passes the code on through the event arguments. The handler is removed in finally
 * because Instance is shared by every caller.
 */
using WpfControls.Licensing;
using Xunit;

namespace Tests.WpfControls
{
    public class LicensingLogicTests
    {
        [Fact]
        public void ProcessCode_AnswersInternalErrorWithoutHandler_AndTheHandlersResultWithOne()
        {
            var logic = LicensingLogic.Instance;
            Assert.Equal(LicensingLogic.ProcessCodeResult.InternalError, logic.ProcessCode("ABC"));

            string seen = null;
            LicensingLogic.OnProcessCodeEventHandler handler = (s, e) => { seen = e.Code; return LicensingLogic.ProcessCodeResult.ErrorInCode; };
            logic.OnProcessCode += handler;
            try
            {
                Assert.Equal(LicensingLogic.ProcessCodeResult.ErrorInCode, logic.ProcessCode("ABC"));
                Assert.Equal("ABC", seen);
            }
            finally
            {
                logic.OnProcessCode -= handler;
            }
        }
    }
}
