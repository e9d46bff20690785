/*
 * Models the site-level energy plant for one greenhouse section: a combined heat and power unit, a
 * boiler and a heat buffer. Daily shifts the buffer fill curve to the day's sunrise and sunset,
 * sets the buffer reserve and resets CO2 dosing. Update decides whether peak delivery forces the
 * CHP on, whether this hour lies in the dosing period, and how much buffer room is free. The
 * section reads doseerPeriode, WKKmoetAan, Bufferruimte and the efficiencies while simulating, so
 * Update must precede it each hour. Simulate then collects the section's demands and splits heat
 * over CHP, buffer and boiler.
 */
using System;
using System.Xml;
using ElreNia;

namespace Kassimdll {
	class Bedrijf {
		Model model;
		public Afdeling afd;
		public double wkkPelMax, wkkPthMAx;
		public double PthWkk, PelWkk;
		public bool Pieklevering;
		public double buffercap;
		public double bufferVulling;
		public double Bufferruimte;
		public int startCO2delay, stopCO2advance;
		public double gewensteVullingHTbuffer;
		public bool doseerPeriode, WKKmoetAan;

		public int zonOp, zonOn;
		public double Pketel;
		public double gasverbruik, Elekverbruik;
		public double Wvraag, Kvraag;
		public double KetelvoorCO2, WKKvoorCO2;
		public double Pvernietig;
		public double m3AquifIn, MJAquifIn;
		public ElreNia.Matrix vulcurve = new Matrix("vulcurve");
		public double wkkEtaEl = 0.4, wkkEtaTh = 0.55;

		public Bedrijf(XmlNode node, Model model) {
			this.model = model;

			// Buffer volume in m3/ha becomes stored heat per m2 of floor: water at 4.18E6 J/m3K
			// over a 50 K swing, divided by 10000 m2/ha. For example, 100 m3/ha gives 2.09E6 J/m2.
			buffercap = new XmlParameter(node, "bedrijf", "buffervolume", 100, "m3/ha").AsDouble * 4.18E6 * 50 / 10000.0;
			// Six rows of (hour, target fill): half full at midnight, empty at the peak start, 10%
			// two hours later, 90% two hours before the peak stop, full at the stop, and half
			// again at hour 24.
			vulcurve.Resize(6, 2);
			double piekstart = 6d, piekstop = 18;

			vulcurve[0, 0] = 0; vulcurve[0, 1] = 0.5 * buffercap;
			vulcurve[1, 0] = piekstart; vulcurve[1, 1] = 0;
			vulcurve[2, 0] = piekstart + 2; vulcurve[2, 1] = 0.10 * buffercap;
			vulcurve[3, 0] = piekstop - 2; vulcurve[3, 1] = 0.9 * buffercap;
			vulcurve[4, 0] = piekstop; vulcurve[4, 1] = buffercap;
			vulcurve[5, 0] = 24; vulcurve[5, 1] = 0.5 * buffercap;

			startCO2delay = new XmlParameter(node, "bedrijf", "startCO2delay", 0).AsInt;
			stopCO2advance = new XmlParameter(node, "bedrijf", "stopCO2advance", 0).AsInt;

			// Capaciteiten warmtekrachtinstallatie 
			wkkPelMax = new XmlParameter(node, "bedrijf/wkk", "Pelek", 0, "W/m2").AsDouble;
			if (wkkPelMax > 0) {
				Pieklevering = new XmlParameter(node, "bedrijf/wkk", "piekLevering", false).AsBool;
				wkkEtaEl = new XmlParameter(node, "bedrijf/wkk", "etaElek", 40, "%").AsDouble / 100.0;
				wkkEtaTh = new XmlParameter(node, "bedrijf/wkk", "etaTherm", 55, "%").AsDouble / 100.0;
                // Thermal capacity follows from electric capacity. For example, 50 W/m2 at 40% and
                // 55% gives 68.75 W/m2. Without a CHP it stays 0, so every CHP heat cap in
                // Simulate is zero.
                wkkPthMAx = wkkPelMax / wkkEtaEl * wkkEtaTh;
			}
			afd = new Afdeling(node, model, this, 0);
		}

		public void Daily() {
			//Piekplaning opzetten
			vulcurve[1, 0] = SimObj.SunRise + this.startCO2delay;
			vulcurve[4, 0] = SimObj.SunSet - this.stopCO2advance;
			vulcurve[2, 0] = vulcurve[1, 0] + 0.25 * (vulcurve[4, 0] - vulcurve[1, 0]);
			vulcurve[3, 0] = vulcurve[1, 0] + 0.75 * (vulcurve[4, 0] - vulcurve[1, 0]);

			// Index of 05:00 on the current day; a cold morning keeps 80% of the buffer in
			// reserve. The count check stops reads past the end of the weather series.
			int wentering = SimObj.SimDay * 24 + 5;
			if (wentering < model.Meteo.Count && model.Meteo.Tout[wentering] < 5)
				gewensteVullingHTbuffer = buffercap * 0.8;
			else
				gewensteVullingHTbuffer = 0;

			zonOp = Convert.ToInt32(Math.Round(SimObj.SunRise));
			zonOn = Convert.ToInt32(Math.Round(SimObj.SunSet));
			doseerPeriode = false;
		}

		public void Update() {
			this.WKKmoetAan = false;
			if ((SimObj.PeakHour) && (this.Pieklevering)) {
				this.WKKmoetAan = true;
			}

			if ((SimObj.HourOfDay >= (zonOp + this.startCO2delay)) && (SimObj.HourOfDay < (zonOn - this.stopCO2advance))) {
				this.doseerPeriode = true;
			} else {
				this.doseerPeriode = false;
			}

			if (doseerPeriode) {
				// Free room up to the curve's target, spread over one hour so joules become watts.
				// It is zero when the buffer is above target and is not refreshed outside the
				// dosing period.
				Bufferruimte = Math.Max(0, vulcurve.Table1(SimObj.HourOfDay) - bufferVulling) / 3600.0; //J/s=W
				if (Double.IsNaN(Bufferruimte))
					throw new Exception("Bufferruimte is NaN");
			}
		}


		public void Simulate() {
			double PbufKin = 0, PbufKout = 0;
            
			Pketel = 0;
			Elekverbruik = 0;
			Wvraag = 0;
			Kvraag = 0;
			KetelvoorCO2 = 0;
			WKKvoorCO2 = 0;

			Elekverbruik += afd.relFractie * (afd.Plamp + afd.PpompenEnVent);
			Wvraag += afd.relFractie * afd.Pverw;
			Kvraag = 0;
			KetelvoorCO2 += afd.relFractie * afd.KetelvoorCO2;
			WKKvoorCO2 += afd.relFractie * afd.WKKvoorCO2;

			if (this.WKKmoetAan) {
                    // Peak delivery runs the CHP at the heat matching 40 W/m2 electric, capped at
                    // its capacity.
                    this.PthWkk = Math.Min(40 / wkkEtaEl * wkkEtaTh, wkkPthMAx); //pieklevering
			} else {
                //warmtevraag voor verwarming moet altijd worden gedekt (vanuit buffer)
                this.PthWkk = Math.Min(wkkPthMAx, Math.Max(this.WKKvoorCO2, Elekverbruik / this.wkkEtaEl * this.wkkEtaTh));
			}

			if (this.Wvraag > 0) {
				if (this.bufferVulling > this.gewensteVullingHTbuffer) {
					// Discharge covers only the demand left after the CO2 boiler and the CHP. It
					// may use only the heat above the reserve, spread over one hour.
					PbufKout = Math.Min(
						Wvraag - KetelvoorCO2 - PthWkk,
						(this.bufferVulling - this.gewensteVullingHTbuffer) / 3600.0
						);
				}

				if (Double.IsNaN(PbufKout))
					Console.WriteLine("we hebben een NaN in de PBufferUit");
				if (PbufKout < 0) PbufKout = 0;
                        PthWkk = Math.Min(wkkPthMAx, Math.Max(PthWkk, Elekverbruik / this.wkkEtaEl * this.wkkEtaTh)); // wkk verhoogd in verhouding met elektra

                //Kvraag2: wat er aan warmte over blijft of eerst verbruikt moet worden.
                double Kvraag2 = Wvraag - KetelvoorCO2 - PthWkk - PbufKout;
				Pketel = KetelvoorCO2;
					// The boiler covers its CO2 share plus any remaining deficit, and any surplus
					// is stored.
					if (Kvraag2 > 0) {
						Kvraag2 = Wvraag - KetelvoorCO2 - PthWkk - PbufKout;
						Pketel = KetelvoorCO2 + Kvraag2;
					}
				PbufKin = Math.Max(0, PthWkk + Pketel + PbufKout - Wvraag);
			} else { //  buffer beladen, 
				Pketel = KetelvoorCO2;
				PbufKout = 0;
				PbufKin = PthWkk + KetelvoorCO2;
			}

			// Net power over the one-hour step, converted to joules.
			bufferVulling += (PbufKin - PbufKout) * 3600;

			// Het buffervolume kan oplopen tot een maximaal niveau. Het overschot wordt vernietigd
			Pvernietig = 0;
			// Heat above capacity is discarded and reported as power.
			if (bufferVulling > buffercap) {
				Pvernietig = (bufferVulling - buffercap) / 3600;
				bufferVulling = buffercap;
			}
			PelWkk = (PthWkk) / this.wkkEtaTh * this.wkkEtaEl;
			gasverbruik = (Pketel + PelWkk / this.wkkEtaEl) / 31E6;
		}
	}
}
