using System;
using System.Xml;
using ElreNia;

namespace WaterModeldll
{
    /// <summary>
    /// The nutrient solution of a water stream: one Element per ElementType, in mmol/l.
    /// </summary>
    public class Solution
    {
        public static readonly int Count = Enum.GetValues(typeof(ElementType)).Length;
        public static readonly string[] Names = Enum.GetNames(typeof(ElementType));
        /// <summary>
        /// Molar mass in g/mol, in ElementType order.
        /// </summary>
        public static readonly double[] MolarMass = { 18.04, 62.00, 39.10, 22.99, 35.45, 30.97, 40.08, 24.31, 96.06, 61.02, 55.85, 54.94, 65.38, 10.81, 63.55 };

        private Element[] elements = new Element[Count];

        public Solution()
        {
            for (int i = 0; i < Count; i++)
                elements[i] = new Element((ElementType)i, MolarMass[i]);
        }

        /// <summary>
        /// Composition of a water type; an element missing from the XML is 0 mmol/l.
        /// </summary>
        public Solution(XmlNode node, string type) : this()
        {
            for (int i = 0; i < Count; i++)
                elements[i].Conc = new XmlParameter(node, type, Names[i], 0, "mmol/l").AsDouble;
        }

        public Element this[int i]
        {
            get { return elements[i]; }
        }

        public Element Na
        {
            get { return elements[(int)ElementType.Na]; }
        }

        /// <summary>
        /// EC in mS/cm: 0.19 + 0.095 times the cations in meq/l.
        /// </summary>
        public double EC
        {
            get
            {
                double cations = this[(int)ElementType.NH4].Conc + this[(int)ElementType.K].Conc + Na.Conc
                    + 2 * (this[(int)ElementType.Ca].Conc + this[(int)ElementType.Mg].Conc);
                return 0.19 + 0.095 * cations;
            }
        }

        public void Set(Solution other)
        {
            for (int i = 0; i < Count; i++)
                elements[i].Conc = other[i].Conc;
        }
    }
}
