/*
 * Checks the three smoothness scores in SwingFactsHelper against four synthetic x/y paths of 100
 * samples each. Each path is turned into analysis points by
 * CentreOfGravityView.CalculateCOGAnalysisData before the scores are taken. Each test asserts
 * either that a score stays near zero or that it reaches a threshold, so the fixture records which
 * paths each score treats as smooth.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Model.Common;
using TelnoRen.Model.DataComputation.DataViews;

namespace TelnoRen.DALRETIX.Analysis.Tests
{
    [TestFixture]
    public class SwingFactsHelperTest
    {
        /// <summary>
        /// These lists are rebuilt by SetUp before every test and emptied by TearDown after it, so
        /// no test sees data left over from another.
        /// </summary>
        IList<AnalyzeInfo2D> m_LinearCOG;
        IList<AnalyzeInfo2D> m_CircleCOG;
        IList<AnalyzeInfo2D> m_WobblyCircleCOG;
        IList<AnalyzeInfo2D> m_SquareExponentialCOG;

        /// <summary>
        /// NUnit runs this before each test method, not once for the whole fixture.
        /// </summary>
        [SetUp]
        public void RunBeforeAnyTests()
        {
            m_LinearCOG = GenerateLinearCOG();
            m_CircleCOG = GenerateCircleCOG();
            m_WobblyCircleCOG = GenerateWobblyCircleCOG();
            m_SquareExponentialCOG = GenerateSquareExponentialCOG();
        }

        [TearDown]
        public void RunAfterAnyTests()
        {
            m_LinearCOG.Clear();
            m_CircleCOG.Clear();
            m_WobblyCircleCOG.Clear();
            m_SquareExponentialCOG.Clear();
        }

        /// <summary>
        /// Builds 100 samples spaced 10 ms apart (0 to 990 ms), with x = i and y = (0.1·i)². This
        /// traces a parabola from (0, 0) to (99, 98.01); for example, i = 50 gives y = 25.
        /// </summary>
        public static IList<AnalyzeInfo2D> GenerateSquareExponentialCOG()
        {
            DataVector x = new DataVector();
            DataVector y = new DataVector();
            for (int i = 0; i < 100; ++i)
            {
                x.Add(new DataInfo(SIUnitTypes.meter, i, TimeSpan.FromMilliseconds(10 * i)));
                y.Add(new DataInfo(SIUnitTypes.meter, Math.Pow(i * 0.1, 2), TimeSpan.FromMilliseconds(10 * i)));
            }

            return CentreOfGravityView.CalculateCOGAnalysisData(x, y);
        }

        public static IList<AnalyzeInfo2D> GenerateCircleCOG()
        {
            DataVector x = new DataVector();
            DataVector y = new DataVector();
            for (int i = 0; i < 100; ++i)
            {
                // Dividing by 99 makes i = 0 and i = 99 land on the same point (100, 0), so the
                // path is a closed circle of radius 100 m.
                double angle = 2 * Math.PI * (i / 99.0);
                x.Add(new DataInfo(SIUnitTypes.meter, Math.Cos(angle) * 100 + 0, TimeSpan.FromMilliseconds(10 * i)));
                y.Add(new DataInfo(SIUnitTypes.meter, Math.Sin(angle) * 100 + 0, TimeSpan.FromMilliseconds(10 * i)));
            }

            return CentreOfGravityView.CalculateCOGAnalysisData(x, y);
        }

        public static IList<AnalyzeInfo2D> GenerateWobblyCircleCOG()
        {
            DataVector x = new DataVector();
            DataVector y = new DataVector();
            for (int i = 0; i < 100; ++i)
            {
                double angle = 2 * Math.PI * (i / 99.0);
                // The wobble angle turns 20 times as fast as the main angle, so over the loop x
                // and y are scaled by factors that swing between 0.9 and 1.1 twenty times.
                double wobble = 20 * 2 * Math.PI * (i / 99.0);
                x.Add(new DataInfo(SIUnitTypes.meter, (1 + Math.Cos(wobble) * 0.1) * (Math.Cos(angle) * 100) + 0, TimeSpan.FromMilliseconds(10 * i)));
                y.Add(new DataInfo(SIUnitTypes.meter, (1 + Math.Sin(wobble) * 0.1) * (Math.Sin(angle) * 100) + 0, TimeSpan.FromMilliseconds(10 * i)));
            }

            return CentreOfGravityView.CalculateCOGAnalysisData(x, y);
        }

        public static IList<AnalyzeInfo2D> GenerateLinearCOG()
        {
            DataVector x = new DataVector();
            DataVector y = new DataVector();
            for (int i = 0; i < 100; ++i)
            {
                // This is a straight line with slope 2: x runs from −10 to 9.8 in steps of 0.2,
                // and y runs from −10 to 29.6 in steps of 0.4.
                x.Add(new DataInfo(SIUnitTypes.meter, 0.2 * i - 10, TimeSpan.FromMilliseconds(10 * i)));
                y.Add(new DataInfo(SIUnitTypes.meter, 0.4 * i - 10, TimeSpan.FromMilliseconds(10 * i)));
            }

            return CentreOfGravityView.CalculateCOGAnalysisData(x, y);
        }


        [Test]
        public void TestSmoothness1()
        {
            double ans;

            ans = SwingFactsHelper.GetSmoothness1(m_LinearCOG);
            // The ±1e-10 band treats the score as zero apart from floating-point rounding. Of the
            // four paths, only the wobbly circle is expected to rise above it.
            Assert.LessOrEqual(ans, 0.0000000001);
            Assert.GreaterOrEqual(ans, -0.0000000001);

            ans = SwingFactsHelper.GetSmoothness1(m_CircleCOG);
            Assert.LessOrEqual(ans, 0.0000000001);
            Assert.GreaterOrEqual(ans, -0.0000000001);

            ans = SwingFactsHelper.GetSmoothness1(m_WobblyCircleCOG);
            Assert.GreaterOrEqual(ans, 0.0000000001);

            ans = SwingFactsHelper.GetSmoothness1(m_SquareExponentialCOG);
            Assert.LessOrEqual(ans, 0.0000000001);
            Assert.GreaterOrEqual(ans, -0.0000000001);
        }

        [Test]
        public void TestSmoothness2()
        {
            double ans;

            ans = SwingFactsHelper.GetSmoothness2(m_LinearCOG);
            // Only the straight line is expected to score within ±0.1 here; all three curved paths
            // must reach at least 0.1.
            Assert.LessOrEqual(ans, 0.1);
            Assert.GreaterOrEqual(ans, -0.1);
            
            ans = SwingFactsHelper.GetSmoothness2(m_CircleCOG);
            Assert.GreaterOrEqual(ans, 0.1);
            
            ans = SwingFactsHelper.GetSmoothness2(m_WobblyCircleCOG);
            Assert.GreaterOrEqual(ans, 0.1);
            
            ans = SwingFactsHelper.GetSmoothness2(m_SquareExponentialCOG);
            Assert.GreaterOrEqual(ans, 0.1);
        }

        [Test]
        public void TestSmoothness3()
        {
            double ans;

            ans = SwingFactsHelper.GetSmoothness3(m_LinearCOG);
            // For this score the parabola joins the straight line inside ±0.1, while both circles
            // must still reach 0.1.
            Assert.LessOrEqual(ans, 0.1);
            Assert.GreaterOrEqual(ans, -0.1);

            ans = SwingFactsHelper.GetSmoothness3(m_CircleCOG);
            Assert.GreaterOrEqual(ans, 0.1);

            ans = SwingFactsHelper.GetSmoothness3(m_WobblyCircleCOG);
            Assert.GreaterOrEqual(ans, 0.1);
            
            ans = SwingFactsHelper.GetSmoothness3(m_SquareExponentialCOG);
            Assert.LessOrEqual(ans, 0.1);
            Assert.GreaterOrEqual(ans, -0.1);
        }
    }
}
