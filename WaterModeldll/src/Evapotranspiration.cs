/*
 * Fills two per-timestep arrays of equal length, evapotranspiration and water uptake.
 * Evapotranspiration is either copied in through Set or estimated in CalcDeGraaf from radiation,
 * the difference between pipe and air temperature, and growth stage. Uptake is then derived from
 * each value. The properties wrap the live arrays, so a later Set or CalcDeGraaf changes what an
 * earlier returned view shows.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;
using ElreNia;

namespace WaterModeldll
{
	public class Evapotranspiration
	{
		private double wgrf;
		private double count;

		//output evapotransipratie in L/m2/h
		private double[] evapotransp;

		//output waterivoer in L/m2/h
		private double[] waterUptake;

		public Evapotranspiration( CropName crop, int count )
		{
			this.count = count;

			switch( crop ) {
				case CropName.tomaat:
					wgrf = 0.1;
					break;
				default:
					wgrf = 0.1;
					break;
			}

			evapotransp = new double[count];
			waterUptake = new double[count];
		}

		public void Set( double[] transpiration )
		{
			// The input must have exactly the count given to the constructor.
			if( evapotransp.Length != transpiration.Length ) {
				throw new Exception( "huh ?" );
			}

			for( int i = 0; i < transpiration.Length; i++ ) {
				evapotransp[i] = transpiration[i];
				// This equals evapotransp/(1-wgrf); with wgrf 0.1, 1 L/m2/h gives about 1.111.
				waterUptake[i] = evapotransp[i] * ( 1 + wgrf / ( 1 - wgrf ) );
			}
		}

		public void CalcDeGraaf( XmlNode userParNode, CropName cropType, double[] Tair, double[] Rad, double[] Tpipe, double[] growStage )
		{
			double paramStraling = new XmlParameter( userParNode, "admin/evapotranspiration", "radiationfactor", 2.2, "-", "Empirical factor for radiation influence" ).AsDouble;
			double paramVerwarming = new XmlParameter( userParNode, "admin/evapotranspiration", "heatingfactor", 0.18, "-", "Empirical factor for pipe temperature" ).AsDouble;

			double kasBreedte = new XmlParameter( userParNode, "bedrijf/afdeling1", "kapbreedte", 4, "m" ).AsDouble;
			double pijpDiam = new XmlParameter( userParNode, "bedrijf/afdeling1", "pijpdiameter", 51, "mm" ).AsDouble;
			double npipeperKap = new XmlParameter( userParNode, "bedrijf/afdeling1", "npijpPerKap", 5, "-" ).AsDouble;

			// With the defaults of 5 pipes per 4 m span and 51 mm diameter: (5*3.2/4)*(51/255) =
			// 4*0.2 = 0.8.
			double npipe = ( npipeperKap * 3.2 / ( kasBreedte ) ) * ( pijpDiam / 255.0 );

			// Tair, Rad, Tpipe and growStage must each hold at least count entries.
			for( int i = 0; i < count; i++ ) {
				
				//J/cm2/min to kJ/m2/min
				double straling = Rad[i] / ( 10000.0 );

				//Diff Pijptemp.
				double verw = ( Tpipe[i] - Tair[i] ) / ( 60 );

				double eStr = paramStraling * straling * 0.001;
				double eVer = paramVerwarming * verw * 0.0001 * npipe;

				// growStage scales both terms, so a stage of 0 gives zero evapotranspiration and
				// zero uptake.
				evapotransp[i] = ( eStr + eVer ) * growStage[i];
				waterUptake[i] = evapotransp[i] * ( 1 + wgrf / ( 1 - wgrf ) );
			}
		}

		public ReadOnlyCollection<double> Evapotransp
		{
			get { return new ReadOnlyCollection<double>( evapotransp ); }
		}

		public ReadOnlyCollection<double> WaterUptake
		{
			get { return new ReadOnlyCollection<double>( waterUptake ); }
		}
	}
}
