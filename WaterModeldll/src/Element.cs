/*
 * Holds one element of a solution: its type, its molar mass and a settable concentration in
 * mmol/l. Its name is the enum member's text, which other classes use as the XML key for that
 * element.
 */
using System;
using ElreNia;

namespace WaterModeldll
{
	public class Element
	{
		private ElementType type;
		

		private double conc; //In mmol/l
		private double molarMass;

		public Element( ElementType type, double molarMass )
		{
			this.type = type;
			this.molarMass = molarMass;
		}


		public ElementType Type
		{
			get { return type; }
		}

		public string Name
		{
			get { return type.ToString(); }
		}

		public double Conc
		{
			get { return conc; }
			set { conc = value; }
		}

		public double MolarMass
		{
			get { return molarMass; }
		}
	}
}
