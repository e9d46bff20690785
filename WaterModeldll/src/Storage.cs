/*
 * Models a water store with a current volume, a maximum and a mixed solution. Fill adds water up
 * to the free space and blends concentrations by volume. Empty removes water, optionally limited
 * to a maximum flow per timestep. Per-step totals (From, To) are cleared by Step, while VolumeOut
 * keeps growing. A priority of 0 disables the storage.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using ElreNia;

namespace WaterModeldll
{
	public class Storage
	{
		private bool enabled = true;
		private int priority;
		private int timestep;
		private StorageType type;
		public Solution solution;

		private double startCap;  // Start Capaciteit in [m3]
		private double cap;       // Capaciteit in [m3]
		private double maxCap;    // Maximale capaciteit in [m3]
		private double maxFlow;    // Maximale outflow in [m3/s]
		private bool maxFlowEna;
		private double cumfrom;
		private double cumto;
		private double volIn;
		private double volOut;

		//---------------------------------------

		public Storage( XmlNode node, StorageType type, int timestep, double defMaxCap, double defMaxFlow, double defStartCap )
		{
			this.type = type;
			this.timestep = timestep;
			string nodepath = "storage/" + type.ToString();

			solution = new Solution();

			XmlParameter pmaxcap = new XmlParameter( node, nodepath, "maxcap", defMaxCap, "m3/ha", "Maximum capacity" );
			// Multiplying by 1000 and dividing by 10000 turns m3/ha into L/m2; for example, 50
			// becomes 5.
			maxCap = pmaxcap.AsDouble * 1000 / 10000;

			XmlParameter pmaxflow = new XmlParameter( node, nodepath, "maxflow", defMaxFlow, "m3/ha/h", "Maximum out flow" );
			// The extra division by 3600 gives a per-second rate, so 36 m3/ha/h becomes 0.001.
			// Empty multiplies it by timestep, so that limit assumes timestep is in seconds.
			maxFlow = pmaxflow.AsDouble * 1000 / 10000 / 3600;

			XmlParameter pmaxflowena = new XmlParameter( node, nodepath, "maxflowEna", false, "bool", "Maximum out flow enabled" );
			maxFlowEna = pmaxflowena.AsBool;

			XmlParameter pstartcap = new XmlParameter( node, nodepath, "startcap", defStartCap, "m3/ha", "Start capacity" );
			cap = pstartcap.AsDouble * 1000 / 10000;

			// A start volume above the maximum is clipped, so the storage starts full.
			cap = Math.Min( cap, maxCap );
			startCap = cap;
			
			try {
				XmlParameter ppriority = new XmlParameter( node, nodepath, "priority", 0, "-", "Priority" );
				priority = ppriority.AsInt;
			} catch {
				priority = 0;
			}

			if( priority == 0 ) {
				enabled = false;
			}
		}


		//---------------------------------------

		public bool Enabled
		{
			get{ return enabled; }		
		}

		public int Priority
		{
			get{ return priority; }
		}

		public StorageType Type
		{
			get { return type; }
		}


		//---------------------------------------

		public double Empty( double reqVol )
		{
			return Empty( reqVol, true, true );
		}

		public double Empty( double reqVol, bool respectMaxFlow, bool includeElements )
		{
			// For example, with cap 10 and a request of 8, the result is 8. With the flow limit
			// enabled and maxFlow*timestep = 3, it is 3.
			double vol = Math.Min( reqVol, cap );

			// Restrict amount of out flow for a specific point in time unless otherwise
			// is specified by the user
			if( respectMaxFlow && maxFlowEna ) {
				vol = Math.Min( vol, maxFlow * timestep );
			}

			cumfrom += vol;

			// Adjust concentration level
			if( vol > 0 ) {
				// When the solutes stay behind, concentration rises by cap/(cap-vol): cap 10, vol
				// 2 and conc 5 give 6.25. The cap != vol check avoids dividing by zero when the
				// storage is emptied fully.
				if( !includeElements && cap != vol ) {
					for( int i = 0; i < Solution.Count; i++ ) {
						solution[i].Conc *= cap/(cap-vol);
					}
				}

				// Resulting total capacity
				cap -= vol;
			}

			volOut += vol;
			
			return vol;
		}

		public void AddElement( int i, double mmolAdd )
		{
			if( cap > 0 ) {
				// The mmol are spread over the current volume, so cap 5 plus 10 mmol raises conc
				// by 2. Nothing is added to an empty storage.
				solution[i].Conc += ( ( mmolAdd / cap ) );
			}
		}

		public void AddElements( Solution sol, double vol )
		{
			if( cap > 0 ) {
				for( int i = 0; i < Solution.Count; i++ ) {
					// Adds the solutes of vol without adding its water: cap 10 at conc 2 plus vol
					// 5 at conc 4 gives (20+20)/10 = 4.
					solution[i].Conc = ( solution[i].Conc * cap + sol[i].Conc * vol ) / cap ;
				}
			}
		}
		
		public double RemoveElement( int i, double mmolRem )
		{
			if( cap > 0 ) {
				double cur = solution[i].Conc * cap;
				solution[i].Conc = Math.Max( 0, ( cur - mmolRem ) ) / cap;
				// Removal is clamped at the amount present: with 6 mmol present and 10 requested,
				// conc becomes 0 and 6 is returned.
				return Math.Min( mmolRem, cur );
			} else {
				return 0;
			}
		}


		public double Fill( Storage str, double vol )
		{
			return Fill( str.solution, vol );
		}

		public double Fill( Solution sol, double vol )
		{
			double capCur = maxCap - cap;

			double volNew = Math.Min( vol, capCur );

			cumto += volNew;

			if( volNew > 0 ) {
				for( int i = 0; i < Solution.Count; i++ ) {
					// Blends by volume: cap 4 at conc 2 plus 6 at conc 7 gives (8+42)/10 = 5. The
					// accepted volume is already limited to the free space.
					solution[i].Conc = ( solution[i].Conc * cap + sol[i].Conc * volNew ) / ( cap + volNew );
				}

				cap += volNew;
				volIn += volNew;
			}

			return volNew;
		}

		public double Cap
		{
			get { return cap; }
		}
		public double MaxCap
		{
			get { return maxCap; }
		}

		public double RestCap
		{
			get { return maxCap - cap; }
		}

		public double RestCapLevel( double minLevel )
		{
			// Volume above a relative minimum level: RelCap 0.6, minLevel 0.2 and maxCap 10 give
			// 4.
			return Math.Max( 0, RelCap - minLevel ) * maxCap;
		}

		public double MaxFlow
		{
			get { return maxFlow; }
		}

		public double RelCap
		{
			get {
				if( maxCap > 0 ) {
					return cap / maxCap;
				} else {
					return 0;
				}
			}
		}

		public double From
		{
			get { return cumfrom; }
		}

		public double To
		{
			get { return cumto; }
		}

		public double EC
		{
			get
			{
				return solution.EC;
			}
		}

		public double VolumeOut
		{
			get { return volOut; }
		}

		public void Step()
		{
			// Only the per-step counters are cleared; the volume, concentrations and VolumeOut
			// carry over.
			cumfrom = 0;
			cumto = 0;
		}
	}
}
