/*
 * Holds the target drain water: an EC read from greenhouse/drainDemand with a default of 2.2, and
 * a concentration for each solution element with a default of 0 mmol/l, read by the element's
 * name.
 */
using System.Xml;
using ElreNia;

namespace WaterModeldll
{
	public class DrainDemand
	{
		private double ec;
		private Solution solution;

		public DrainDemand( XmlNode node )
		{
			solution = new Solution();

			string nodepath = "greenhouse/drainDemand";
			
			ec = new XmlParameter( node, nodepath, "EC", 2.2 ).AsDouble;
			
			for( int i = 0; i < Solution.Count; i++ ) {
				solution[i].Conc = new XmlParameter( node, nodepath, solution[i].Name, 0, "mmol/l" ).AsDouble;
			}
		}

		public double EC
		{
			get { return ec; }
		}

		public Element this[int i]
		{
			get { return solution[i]; }
		}
	}
}
