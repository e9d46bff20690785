/*
 * Computes how much of each solution element a crop takes up with a given water volume. Na and Cl
 * uptake scales with their current concentration in the source storage, while every other element
 * uses a fixed per-volume factor read from the admin/uptake XML section.
 */
using System.Xml;
using ElreNia;

namespace WaterModeldll
{
	public class CropUptake
	{
		private Storage source;
		private double[] volumeFac = new double[Solution.Count];
		private double[] concCoeff = new double[Solution.Count];

		public CropUptake( XmlNode node, Storage source, CropName cropType )
		{
			this.source = source;

			for( int i = 0; i < Solution.Count; i++ ) {
				
				// Na and Cl keep a volumeFac of zero and the other elements keep a concCoeff of
				// zero, so Calc has to pick the right array per element.
				if( i != (int)ElementType.Na && i != (int)ElementType.Cl ) { 
					volumeFac[i] = new XmlParameter( node, "admin/uptake", Solution.Names[i], 0, "mmol/l" ).AsDouble;
				}
			}

			concCoeff[(int)ElementType.Na] = new XmlParameter( node, "admin/uptake", ElementType.Na.ToString(), 0.00099, "-" ).AsDouble;
			concCoeff[(int)ElementType.Cl] = new XmlParameter( node, "admin/uptake", ElementType.Cl.ToString(), 0.25, "-" ).AsDouble;
		}


		public double Calc( double volume, int elementIndex )
		{
			switch( elementIndex ) {
				case (int)ElementType.Na:
				case (int)ElementType.Cl:
					// With the default Na coefficient 0.00099, a source Na of 10 mmol/l and volume
					// 2, uptake is 0.00099*10*2 = 0.0198.
					return concCoeff[elementIndex] * source.solution[elementIndex].Conc * volume;
				default:
					return volumeFac[elementIndex] * volume;
			}
		}
	}
}
