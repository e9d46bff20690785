using System;
using System.Collections.Generic;
using System.Xml;
using ElreNia;

namespace Kassimdll {
	class Afdeling {
		#region 'rate-variables'
		//buisregeling
		double ventvochtmax, rcVentvocht;
		#endregion

		#region 'readonly variables from xml'
		Model model;
		Bedrijf bedrijf;

		CropType gewastype;
		double spDag, spNacht, PbandVent, ventTemp, lichtverh, lichtvBeg, lichtvEnd, lichtvTraject, spRV, minbuis, spCO2, IglobSchaduw, ToutScherm; //Setpoints
		double transmdek, maxVent, VOminbuis, dTaanvoer, dTretour, WelekPerWverw, PelAssim;
        List<int> plantDag, ruimDag;
		bool teeltwiss;
		#endregion

		#region 'variables'
		public double PARcrop, RADcrop;
		public double relFractie = 1.0;
		public double Tkas = 18, Tcan = 18;
		int teller;
		double pipeDiam, pipeCount, bkap, gooth, kWaarde, leakage, alfabodem = 12;
		public double kgCO2;
		double bodemAbsorptieCoef = 0.5;
		bool energiescherm; double transPAR_sc, transNIR_sc, Isolat_sc;
		bool[] illumDays = null, illumHours = null;
		public double lai, startlai, maxlai;
		double absCanPAR = 1, absCanNIR = 1;
		double FoggingCap, iglobIllumOff, kdek, transmPAR, transmNIR;
		double maxZuiver;
		public double Tbodem;
		double bodemAbsorptie;
		public bool Eschermdicht = false, Sschermdicht = false;
		public double Tpipe, Tcov;

		public double condensatie, verdamping;
		double gewasAbsorptie;
		double kgZuivereCO2;
		public double Plamp;
		public double PpompenEnVent, KetelvoorCO2, WKKvoorCO2, assimilation, maintenance, biomass;
		double graadPerW;
		public double spTair;
		public double spVent;
		public double Pminbuis;
		public double RVkas, Xkas, Pverw;
		public double vent, ppm, Zuiver, PgewasVoelb, PgewasLat;
		public double VochtafvoerBiBu;
		public double Pfogging, CO2gift;
		#endregion

		#region 'init'
		internal Afdeling(XmlNode node, Model model, Bedrijf bedrijf, int index) {
			this.model = model;
			this.bedrijf = bedrijf;

			string key = "bedrijf/afdeling" + Convert.ToString(index + 1);

			bkap = new XmlParameter(node, key, "kapbreedte", 4, "m").AsDouble;          // De kapbreedte is heel belangrijk in een breedkapper
			gooth = new XmlParameter(node, key, "hgutter", 5, "m").AsDouble;            // gooteinde NodePark

			kWaarde = new XmlParameter(node, key, "kwaarde", 6, "W/m²K").AsDouble;
			transmdek = new XmlParameter(node, key, "transmdek", 80, "%").AsDouble / 100.0; //NodePark
			leakage = new XmlParameter(node, key, "leakage", 0.00013, "m3/m2/s per m/s windspeed").AsDouble;

			// CO2 capacity given per hectare per hour becomes kg/m2/s: 180 kg/ha/h gives 180 /
			// 3600 / 10000 = 5E-6.
			kgCO2 = new XmlParameter(node, key, "CO2doseCap", 180, "kg/ha/h").AsDouble / 3600.0 / 10000.0;
			kgZuivereCO2 = new XmlParameter(node, key, "pureCO2doseCap", 0, "kg/ha/h").AsDouble / 3600 / 10000; //nodePark

			energiescherm = new XmlParameter(node, key, "energyscreen", true, "bool").AsBool;
			transPAR_sc = new XmlParameter(node, key, "screenTransPAR", 80, "%").AsDouble / 100.0;
			transNIR_sc = new XmlParameter(node, key, "screenTransNIR", 80, "%").AsDouble / 100.0;
			Isolat_sc = new XmlParameter(node, key, "screenIsulationFactor", 0.45, "-").AsDouble;


			pipeDiam = new XmlParameter(node, key, "pijpdiameter", 51, "mm").AsDouble;
			pipeCount = new XmlParameter(node, key, "npijpPerKap", 5, "-").AsDouble;

			if (Isolat_sc > 1)
				throw new Exception("Screen insulation factor must be between 0 and 1");

			// Heat output of the pipe rail at 10 and 20 degrees above air, per m2 of floor: pipeCount
			// pipes of the chosen diameter run along each span of width bkap.
			double p1 = GHfun.Ppipe(10.0, pipeDiam) * pipeCount / bkap;
			double p2 = GHfun.Ppipe(20.0, pipeDiam) * pipeCount / bkap;
			// Inverse slope of the pipe curve: degrees of pipe over air per W/m2 of heating. The
			// pipe temperature in Simulate is derived from this.
			graadPerW = 10.0 / (p2 - p1);

			spDag = new XmlParameter(node, key, "spTday", 20, "oC").AsDouble;
			spNacht = new XmlParameter(node, key, "spTnight", 18, "oC").AsDouble; //SpTkasNacht  
			ventTemp = new XmlParameter(node, key, "ventTemp", 24, "oC").AsDouble;
			lichtverh = new XmlParameter(node, key, "Lichtverh", 0, "oC").AsDouble;
			lichtvBeg = new XmlParameter(node, key, "lichtverhBeg", 100, "W/m2").AsDouble;
			lichtvEnd = new XmlParameter(node, key, "lichtverhEnd", 300, "W/m2").AsDouble;
			lichtvTraject = lichtvEnd - lichtvBeg;

			PbandVent = new XmlParameter(node, key, "Pband", 4, "oC").AsDouble;

			maxVent = new XmlParameter(node, key, "maxVent", 100, "m3/m2/h").AsDouble / 3600.0; // debiet per vierkante meter NodePark
			spRV = new XmlParameter(node, key, "spRH", 85, "%").AsDouble;                // sp relatieve vochtigheid NodePark
			minbuis = new XmlParameter(node, key, "minbuis", 0, "oC").AsDouble;         // Setpoint minimumbuis NodePark
			spCO2 = new XmlParameter(node, key, "spCO2", 800, "ppm").AsDouble;          // Setpoint CO2 NodePark
			IglobSchaduw = new XmlParameter(node, key, "IglobSchaduw", 1000, "W/m2").AsDouble;
			ToutScherm = new XmlParameter(node, key, "ToutScreen", 8, "oC").AsDouble;    //nodepark

			gewastype = (CropType)Enum.Parse(typeof(CropType), new XmlParameter(node, key, "gewastype", "groente", "groente/potplant/snijbloem").AsString, true);

			plantDag = new XmlParameter(node, key, "plantdag", 330).AsIntList;
			ruimDag = new XmlParameter(node, key, "ruimdag", 320).AsIntList;

			switch (gewastype) {
				case CropType.groente:
					startlai = new XmlParameter(node, key, "startLAI", 1.2, "-").AsDouble;     // Start laiy
					maxlai = new XmlParameter(node, key, "maxLAI", 3, "-").AsDouble;           // Max laiy
					break;
				case CropType.potplant:
					maxlai = new XmlParameter(node, key, "maxLAI", 2, "-").AsDouble;           // Max LAI
					break;
				case CropType.snijbloem:
					maxlai = new XmlParameter(node, key, "maxLAI", 2, "-").AsDouble;           // Max LAI
					break;
			}

			VOminbuis = new XmlParameter(node, key, "VOminbuis", 0.2).AsDouble;           // NodePark (in nodepark 3 als fit parameter genoteerd Om Pmin,buis te berekenen
			dTaanvoer = new XmlParameter(node, key, "dTaanvoer_60W", 40).AsDouble / 60.0;
			dTretour = new XmlParameter(node, key, "dTretour_60W", 25).AsDouble / 60.0;
			WelekPerWverw = new XmlParameter(node, key, "WelekPerWverw", 0.002).AsDouble;

			FoggingCap = new XmlParameter(node, key, "FoggingCap", 0, "gram/uur").AsDouble;
			FoggingCap = FoggingCap / 1000 / 3600; //kg/seconde
			// A fogging capacity under 0.0000036 kg/s, that is below 12.96 kg/h, counts as no
			// fogging and is marked with -1.
			if (FoggingCap < 0.0000036) FoggingCap = -1;

			//Assimilatie belichting
			string belichtingskey = key + "/belichting";
			PelAssim = new XmlParameter(node, belichtingskey, "intensiteit", 0, "micromol/m2/s").AsDouble;
			// The light intensity in micromol/m2/s is converted into lamp power in W/m2: 105
			// micromol gives 105 * 8000 / 105 / 120 = 66.7 W/m2.
			PelAssim *= 8000d / 105.0 / 120.0; // omrekening uit Ass.bel.sterkte.
			if (PelAssim > 0) {
				illumDays = new bool[366];
				for (int i = 0; i < illumDays.Length; i++)
					illumDays[i] = true;

				illumHours = new bool[24];
				for (int i = 0; i < illumHours.Length; i++)
					illumHours[i] = true;

				iglobIllumOff = new XmlParameter(node, belichtingskey, "stralingscrit", 150, "W/m2").AsDouble;

				int tijdAan = new XmlParameter(node, belichtingskey, "tijdAan", 22, "dhour").AsInt;
				// Hour 24 is the same as midnight and must map to 0, because illumHours only has
				// indexes 0 to 23.
				if (tijdAan == 24)
					tijdAan = 0;

				int tijdUit = new XmlParameter(node, belichtingskey, "tijdUit", 20, "dhour").AsInt;
				if (tijdUit == 24)
					tijdUit = 0;

				// Hours from tijdUit up to tijdAan are dark. When the off time is in the morning,
				// or both times are after noon, that span never crosses midnight.
				if (tijdUit < 12) {
					for (int h = tijdUit; h < tijdAan; h++)
						illumHours[h] = false;
				} else if (tijdAan < 12) {
					for (int h = tijdUit; h < 24; h++)
						illumHours[h] = false;
					for (int h = 0; h < tijdAan; h++)
						illumHours[h] = false;
				} else {
					for (int h = tijdUit; h < tijdAan; h++)
						illumHours[h] = false;
				}

				int dagnrStart = new XmlParameter(node, belichtingskey, "DagnrStartBel", 275).AsInt;
				if (dagnrStart == 365)
					dagnrStart = 0;

				int dagnrStop = new XmlParameter(node, belichtingskey, "DagnrStopBel", 90).AsInt;
				if (dagnrStop == 365)
					dagnrStop = 0;

				// Lighting season starting after it stops (275 and 90 by default) covers the turn
				// of the year, so only the days between stop and start are dark.
				if (dagnrStart > dagnrStop) {
					for (int d = dagnrStop; d < dagnrStart; d++)
						illumDays[d] = false;
				} else {
					for (int d = 0; d < dagnrStart; d++)
						illumDays[d] = false;

					for (int d = dagnrStop; d < 365; d++)
						illumDays[d] = false;
				}
			}
			// Soil and air both start at the night setpoint, so the first hour begins close to a
			// steady state.
			Tbodem = spNacht;
			this.Tkas = this.Tbodem;
		}
		#endregion

		#region 'times methods'
		public void Daily() {
			// The current planting is the last plantDag not later than today. Before the first
			// plantDag of the year it falls back to the last entry, the crop planted the year
			// before.
			int plantindex = plantDag.Count - 1;
			for (int w = 0; w < plantDag.Count; w++) {
				if (plantDag[w] > SimObj.DayOfYear) {
					if (w > 0)
						plantindex = w - 1;

					break;
				}
			}

			teeltwiss = false;
			double teeltaantalDagen = 0;
			// A clearing day before the planting day means the crop runs over the new year. Adding
			// 365 counts the days since last year's planting.
			if (ruimDag[plantindex] < plantDag[plantindex]) {
				//Ruimdag is in het volgend jaar
				if (SimObj.DayOfYear < ruimDag[plantindex]) //doordat de simulatie hier start is het zelfs in het jan helemaal ingewikkeld
					teeltaantalDagen = SimObj.DayOfYear - plantDag[plantindex] + 365;
				else if (SimObj.DayOfYear > plantDag[plantindex]) //order is belangrijk, anders ook op ruimdag een teelt
					teeltaantalDagen = SimObj.DayOfYear - plantDag[plantindex];
			} else {
				if ((SimObj.DayOfYear > plantDag[plantindex]) && (SimObj.DayOfYear < ruimDag[plantindex]))
					teeltaantalDagen = SimObj.DayOfYear - plantDag[plantindex]; //normale teelt
			}

			// Zero crop days, including the planting and clearing days themselves, mean an empty
			// house.
			if (teeltaantalDagen <= 0)
				teeltwiss = true;

			//Bepaling laisum
			switch (gewastype) {
				case CropType.groente:
					if (teeltaantalDagen > 0)
						lai = startlai + (maxlai - startlai) / (1.0 + Math.Exp(-0.1 * (teeltaantalDagen - 50.0)));
					else
						lai = 0;

					//als plantdag en ruimdag gelijk zijn dan is er continu een teelt
					if(plantDag[plantindex] == ruimDag[plantindex])
						lai = maxlai;
					break;
				case CropType.potplant:
				case CropType.snijbloem:
					lai = maxlai;
					break;
			}
			// With lai 0 the exponent is -0.6 / 0 = minus infinity, so crop absorption becomes 0
			// and soil absorption takes the full coefficient. The factor 1.1 means the value can
			// go above 1 for a large LAI.
			gewasAbsorptie = 1.1 * Math.Exp(-0.6 / lai);
			bodemAbsorptie = bodemAbsorptieCoef * (1.0 - gewasAbsorptie);
		}

		public void Update() {
			//transmissie kas
			kdek = kWaarde;
			transmPAR = transmdek * 0.5;      //transmissie voor PAR-straling
			transmNIR = transmdek * 0.5;
			double rgobsetlicht = 0.0;    // als Pbel gaat draaien kan de set tijdelijk worden opgehoogd

			// The day setpoint applies only strictly between sunrise and sunset. In the hour
			// around each of them the mean of day and night is used, and outside that band the
			// night setpoint.
			if ((SimObj.HourOfDay >= (bedrijf.zonOp - 1)) && (SimObj.HourOfDay <= (bedrijf.zonOn + 1))) {
				if ((SimObj.HourOfDay > bedrijf.zonOp) && (SimObj.HourOfDay < bedrijf.zonOn)) {
					if (model.Meteo.Iglob[SimObj.Index] > lichtvBeg)
						rgobsetlicht = Math.Min(1.0, (model.Meteo.Iglob[SimObj.Index] - lichtvBeg) / lichtvTraject) * lichtverh;
					spTair = spDag + rgobsetlicht;
				} else {
					spTair = (spNacht + spDag) / 2.0;
				}

				//schaduwdoeken sluiten op hogere straling
				if (model.Meteo.Iglob[SimObj.Index] > IglobSchaduw)
					Sschermdicht = true;
				else
					Sschermdicht = false;

				maxZuiver = kgZuivereCO2;
			} else {
				if (bedrijf.doseerPeriode)
					Console.WriteLine("hier zit iets fout met de stopCO2Advance");
				spTair = spNacht;
			}

			spVent = ventTemp;

			// Scherm actief bij vrieskou.
			Eschermdicht = false;
			if (energiescherm && ((model.Meteo.Tout[SimObj.Index] < ToutScherm) && (model.Meteo.Iglob[SimObj.Index] < 10))) {
				Eschermdicht = true;
				kdek = kdek * (1 - Isolat_sc);
			}

			if (Eschermdicht || Sschermdicht) {
				transmPAR = transmPAR * transPAR_sc;
				transmNIR = transmNIR * transNIR_sc;
			}
			// With no crop the air setpoint drops to 5 degrees, so heating almost stops in an
			// empty house.
			if (lai < 0.1001)
				spTair = 5; //laag om assim te verminderen


			//assimilatie-belichting
			Plamp = 0;
			// illumDays is only created when PelAssim > 0, so the order of this check protects the
			// array access. The day of the year is one-based.
			if ((PelAssim > 0) && (illumDays[SimObj.DayOfYear - 1])) {
				if (illumHours[SimObj.HourOfDay])
					Plamp = PelAssim;

				//Hoogste prioriteit is de hoeveelheid zonlicht in de kas
				if (model.Meteo.Iglob[SimObj.Index] > iglobIllumOff)
					Plamp = 0;
			}

			// Minimum pipe heat grows by 8 * VOminbuis W/m2 for each degree the minimum pipe
			// setting exceeds air setpoint minus 2.
			Pminbuis = Math.Max(0.0, (minbuis - spTair + 2.0) * VOminbuis * 8.0); // verwarming minimumbuis TNO inr. 94.431

			// regeling afhankelijk van straling ongeveer:
			if (model.Meteo.Iglob[SimObj.Index] > 100)
				Pminbuis = Math.Max(0.0, Pminbuis * (300d - model.Meteo.Iglob[SimObj.Index]) / 200d);
		}


		public void Simulate() {
			// Transmissie naar de kasatmosfeer is overig licht. Bij energiescherm is transmissie alleen naar de ruimte
			//boven het scherm. Omdat we een wisselend scherm hebben berekenen we met twee bedekkingsgraden, ten 
			//opzichte van de kas en ten opzichte van de kasatmosfeer.
			double Tscreenkast;
			double Touta;

			if (Eschermdicht == true) {
				Tcov = 0.7 * model.Meteo.Tout[SimObj.Index] + 0.3 * Tkas;
				Tscreenkast = 0.5 * Tcov + 0.5 * Tkas;
				Touta = Tscreenkast;
			} else {
				Tcov = 0.5 * model.Meteo.Tout[SimObj.Index] + 0.5 * Tkas;
				Tscreenkast = Tcov;
				Touta = Tscreenkast;
			}

			// Wat het actuele latente warmteverlies van gewasvocht bedraagt. 
			double condroom = ((Psychro.XVsatu(Tkas) * spRV / 100.0) - Psychro.XVsatu(Touta)) * 4.2 / 1000.0;

			//temperatuurverdeling        
			// Bereken de opwarming van het gewas
			// plus assimilatie belichting
			double Pbodem = bodemAbsorptie * (model.Meteo.Iglob[SimObj.Index] * (transmPAR + transmNIR) + Plamp * 0.55);
			double Pgewas = gewasAbsorptie * ((model.Meteo.Iglob[SimObj.Index] * transmPAR + 0.30 * Plamp) * absCanPAR + (model.Meteo.Iglob[SimObj.Index] * transmNIR + 0.25 * Plamp) * absCanNIR);
			double Pbuisnaarbodem = alfabodem * (Tkas - Tbodem);
			// The soil heat capacity is taken as 510000 J/m2K, so 1 hour of net flux in W/m2 is
			// spread over it.
			Tbodem = Tbodem + (Pbodem + Pbuisnaarbodem) * 3600.0 / 510000.0; //stijging in oC per uur voor bodem
			// Berekening van de latente warmte, gewasvoelbare warmte en verdamping per uur.
			PgewasLat = Transpiration.LatentHeat(RVkas, this.lai, Tkas, Pgewas, ppm, Tcov, Tpipe, Tbodem);
			verdamping = Transpiration.Transp(gewastype, this.lai, Pgewas);
			PgewasVoelb = Pgewas - PgewasLat;

			//ventilatieberekening
			double vochtafvoer = verdamping - condroom;
			// Ventilation is the larger of wind-driven leakage (wind at least 0.1 m/s) and the
			// flow needed to carry away moisture at the setpoint humidity. The divisor has a floor
			// of 0.001, and the whole is capped at maxVent.
			vent = Math.Min(maxVent, Math.Max(leakage * Math.Max(model.Meteo.Windsp[SimObj.Index], 0.1), vochtafvoer / (Math.Max((Psychro.XVsatu(spTair) * spRV) / 100.0 - model.Meteo.XVout[SimObj.Index], 0.001))));

			// bereken de luchttemperatuur op basis van min-buis
			Pverw = Pminbuis;
			double kverw;
			// Air temperature with only minimum pipe heat. kverw is the total heat loss
			// coefficient, so the shortfall below setpoint times kverw is the extra heat needed.
			Tkas = Temp(Pverw, vent, model.Meteo.Tout[SimObj.Index], out kverw);
			// als de luchttemperatuur lager dan sp.ts dan wordt bijverwarming 'verw' berekend
			if(this.Tkas < spTair) {
				Pverw += kverw * (spTair - Tkas);
				Tkas = spTair;
			}

			// Pipe temperature is capped at 90 degrees. Pverw itself is not reduced by this cap.
			Tpipe = Math.Min(90.0, Tkas + graadPerW * Pverw);

			double ventsp;
			if (Tkas > spVent) {
				ventsp = spVent + vent / maxVent * PbandVent;
				// Venting steps up by 0.00028 m3/m2/s (about 1 m3/m2/h) until the air falls below
				// the proportional vent setpoint, which rises by PbandVent over the full range.
				// The last step can run just past maxVent.
				while (vent < maxVent) {
					vent += 0.00028;
					Tkas = Temp(Pverw, vent, model.Meteo.Tout[SimObj.Index], out kverw);
					ventsp = spVent + (vent / maxVent * PbandVent);
					if (Tkas < ventsp)
						break;
					if (vent > maxVent)
						break;
				}
			}

			// Berekening van Tkas is klaar
			Tcan = this.Tkas;

			// Bepalen van de condensatie op het dek voor de volgende stap
			condensatie = Math.Min(0.8 * verdamping, Math.Max(0.0, condroom));

			// vochtgehalte van de lucht bepalen
			Xkas = (verdamping - condensatie) / vent + model.Meteo.XVout[SimObj.Index];

			RVkas = Math.Min(100.0, Xkas / Psychro.XVsatu(Tkas) * 100.0);

			double dirPARcrop = (model.Meteo.Iglob[SimObj.Index] - model.Meteo.Idiff[SimObj.Index]) * transmPAR;
			double difPARcrop = model.Meteo.Idiff[SimObj.Index] * transmPAR + Plamp * 0.3;
			PARcrop = dirPARcrop + difPARcrop;
			RADcrop = PARcrop * 2;

			double sunElevation = Astro.Elevation(SimObj.DayOfYear, SimObj.HourOfDay) * 180 / Math.PI;
            double dagLichtsom = 300;
			// Berekening van de te bereiken co2-concentratie in de kas bij assimilatie en ventilatie
			assimilation = Photosynthesis.Assimilation(dirPARcrop, difPARcrop, sunElevation, ppm, Tkas, lai, dagLichtsom);
			maintenance = Photosynthesis.Maintenance(Tcan, lai);
			biomass = assimilation - maintenance;


			// bedrijfsniveau: doseercapaciteiten en prestaties aan de orde:
			if (bedrijf.doseerPeriode) {
				double buffercapvoordit;
				if (bedrijf.WKKmoetAan)
					buffercapvoordit = Math.Min(40.0 / bedrijf.wkkEtaEl * bedrijf.wkkEtaTh, bedrijf.wkkPthMAx);
				else
					buffercapvoordit = Math.Max(0.0, Math.Min(bedrijf.wkkPthMAx, bedrijf.Bufferruimte));

				double rend = Math.Max(0.0, bedrijf.Bufferruimte - buffercapvoordit);

				// CO2 from flue gas: gas burnt for the heat that can go into the buffer (J /
				// 3.165E7 J/m3 * 1.78 kg/m3), capped at the dosing capacity.
				double weggenomen = Math.Min(kgCO2, (rend + buffercapvoordit / bedrijf.wkkEtaTh) / 3.165E7 * 1.78);

				// ppm and assimilation depend on each other, so they are solved jointly with three
				// fixed-point passes. 1.8E-6 converts ppm of a ventilated flow to kg CO2.
				for (int i = 0; i < 3; i++) {
					ppm = Math.Max(200, (weggenomen + maxZuiver - assimilation + maintenance) / (vent * 1.8E-6) + 350.0);
					// Above the setpoint, dosing is cut to what keeps the setpoint: the
					// ventilation loss plus net uptake.
					if (ppm > spCO2) {
						CO2gift = Math.Max(0, vent * (spCO2 - 350.0) * 1.8E-6 + assimilation - maintenance);
						ppm = spCO2;
					} else
						CO2gift = weggenomen + maxZuiver;

					if (Double.IsNaN(ppm))
						Console.WriteLine("In de berekening van ppm's is een NaN opgetreden");
					assimilation = Photosynthesis.Assimilation(dirPARcrop, difPARcrop, sunElevation, ppm, Tkas, lai, dagLichtsom);
				}

				Zuiver = Math.Max(0, CO2gift - weggenomen);

				//Berekening om te bepalen welke fractie van wat nog moet worden gegeven door de WKK en welke door de ketel.
				double bc = Math.Min(buffercapvoordit * 1.78 / 3.165E7 / bedrijf.wkkEtaTh, CO2gift - Zuiver);
				WKKvoorCO2 = Math.Min(buffercapvoordit, (CO2gift - Zuiver) / 1.78 * 3.165E7 * bedrijf.wkkEtaTh);
				KetelvoorCO2 = Math.Min(rend, (CO2gift - Zuiver - bc) / 1.78 * 3.165E7);

				if (Zuiver > maxZuiver * 1.01) //1% foutmarge in code
					Console.WriteLine("Deze Zuivere CO2dosering had ik niet verwacht");

				// Only when the CHP has no forced peak run is an overshoot over 5% of the buffer
				// space treated as a fault. This returns early, after the dosing values have
				// already been set.
				if (KetelvoorCO2 + WKKvoorCO2 > bedrijf.Bufferruimte * 1.05) {
					if (!bedrijf.WKKmoetAan) {
						Console.WriteLine("De CO2 dosering houdt zich al op afdelingniveau onvoldoende in");
						return;
					}
				}

			} else {//geen CO2-capaciteit is beschikbaar.
				CO2gift = 0;
				Zuiver = 0;
				WKKvoorCO2 = 0;
				KetelvoorCO2 = 0;
				if (difPARcrop < 1)
					ppm = 1.0 / 1.8E6 / (vent * 1.8E-6) + 350;
				else
					ppm = Math.Max(200, -assimilation / (vent * 1.8E-6) + 350.0);

				if (ppm > 1000.0) ppm = 1000.0;
			}
		}

		double Temp(double Pcontrol, double ventControl, double tout, out double kverw) {
			double Pbouw = PgewasVoelb + Plamp * 0.35 + Pcontrol;
			// Steady-state air balance: soil, cover and ventilation (1200 J/m3K air heat capacity)
			// losses against the heat in. The result is the weighted mean temperature khalf /
			// kgroot.
			double khalf = alfabodem * Tbodem + (kdek + ventControl * 1200.0) * tout + Pbouw;
			double kgroot = alfabodem + ventControl * 1200.0 + kdek;
			kverw = kgroot;
			return khalf / kgroot;
		}

		double deltaXbibu(double tkas, double xout) {
			double delx = (Psychro.XVsatu(tkas) * spRV / 100.0) - xout;
			return Math.Max(delx, 0.001);
		}
		void updateVentFunction(double vochtflux, double xout) {
			double delxsetp = deltaXbibu(spTair, xout);
			double delxvent = deltaXbibu(spVent, xout);

			ventvochtmax = vochtflux / delxsetp;
			double ventvochtmin = vochtflux / delxvent;

			// Slope of the ventilation needed for moisture between the heating setpoint and the
			// vent setpoint. Equal setpoints divide by zero.
			rcVentvocht = (ventvochtmin - ventvochtmax) / (spVent - spTair);
		}
		#endregion

		#region 'properties'
		public double groeistadium {
			// A maxlai of zero gives a non-finite stage.
			get { return this.lai / this.maxlai; }
		}
		#endregion
	}
}
