/*
 * Wraps a target nutrient solution, either read per element from admin/recipe with a default of 0
 * mmol/l, or taken as a given Solution. EC is that solution's EC.
 */
using System.Xml;
using ElreNia;

namespace WaterModeldll
{
	public class Recipe
	{
		public Solution solution;

		public Recipe( XmlNode node )
		{
			solution = new Solution();

			for( int i = 0; i < Solution.Count; i++ ) {

				solution[i].Conc = new XmlParameter( node, "admin/recipe", solution[i].Name, 0, "mmol/l" ).AsDouble;

			}
		}

		public Recipe( Solution solution )
		{
			this.solution = solution;
		}


		public double EC
		{
			get { return solution.EC; }
		}
	}
}
