/*
 * Checks how TapChanger counts changes of the tap number given to Process. The second argument
 * selects the on-load or off-load count, Reset clears the counts, and numbers outside
 * MinValidNumber to MaxValidNumber are not counted.
 */
using NUnit.Framework;

namespace Nexus.Tests
{
    [TestFixture]
    public class TestTapChanger
    {
        [Test]
        public void ChangesOnLoad()
        {
            var changer = new TapChanger();
            changer.Process(3, true, true);
            changer.Process(4, true, true);
            changer.Process(4, true, true);
            changer.Process(5, true, true);

            // 3→4 and 4→5 count, and the repeated 4 does not, giving 2.
            Assert.AreEqual(2, changer.Number_Of_Changes_On_Load);
            Assert.AreEqual(0, changer.Number_Of_Changes_Off_Load);

            changer.Reset();
            Assert.AreEqual(0, changer.Number_Of_Changes_On_Load);
        }

        [Test]
        public void ChangesOffLoad()
        {
            var changer = new TapChanger();
            changer.Process(3, false, true);
            changer.Process(2, false, true);
            // A sample of the other shell is remembered but not counted.
            changer.Process(1, false, false);

            Assert.AreEqual(0, changer.Number_Of_Changes_On_Load);
            // Only 3→2 counts. The step to 1 has false as the third argument.
            Assert.AreEqual(1, changer.Number_Of_Changes_Off_Load);
        }

        [Test]
        public void TapOutsideValidRangeNotCounted()
        {
            var changer = new TapChanger { MinValidNumber = 1, MaxValidNumber = 8 };
            changer.Process(3, true, true);
            changer.Process(0, true, true);
            changer.Process(3, true, true);
            changer.Process(9, true, true);

            // Every step goes to or from 0 or 9, both outside 1 to 8, so none of them counts.
            Assert.AreEqual(0, changer.Number_Of_Changes_On_Load);
        }
    }
}
