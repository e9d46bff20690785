using System;
using ElreNia;

namespace Kassimdll {
    /// <summary>
    /// Holds the greenhouse state between calls: Tair, rhAir and ppm carry over to the next
    /// Simulate call and seed the iteration there.
    /// </summary>
    public class EnergyBalanceModel{
        double Tair = 20.0;
        double vent;
        double rhAir = 85.0;
        double ppm = 500.0;
        double HECairCov = 3.0; // heat exchange coef between air and a single cover layer
        double Xair;
        double Ppipe;
        double PgewasLat;
        double HECcovOut;
        double rCovOut;
        double ventSens;
        double ventLat;
        double hCovOut;
        double Co2dose;

        /// <summary>
        /// Simulates the green house dynamics at current time
        /// Any inputs that vary over time are supplied here
        /// External input variables: weather input variables and heat and co2 supply
        /// External constant variables: greenhouse dimensions and other construction parameters
        /// Internal variables: current partial pressures, temperatures, other states
        /// Internal constant parameters: heat transmission co-efficients
        /// Output variables: new partial pressures, temperatures, heat production and other
        /// </summary>
        /// <param name="Tout"></param> // outside temperature [oC]
        /// <param name="Iglob"></param> // global radiation outside [Wm-2]
        /// <param name="windsp"></param> // outside wind speed [m/s]
        /// <param name="RHout"></param> // outside relative humidity [-]
        /// <param name="cloud"></param> // cloud index between 0 .. 1
        /// <param name="Tpipe"></param> // current pipe temperature [oC]
        /// <param name="pipeDiam"></param> // pipe diameter [m]
        /// <param name="window"></param> // ventilation control 0 .. 1
        /// <param name="Plamp"></param> // lamp power [Wm-2 gewas]
        /// <param name="doubleGlass"></param> // is double glass used (true/false)
        /// <param name="screenClosed"></param> // is thermal screen closed (true/false)
        /// <param name="lai"></param> // current leaf area index of the crop [-]
        /// <returns></returns>
        public bool Simulate(double Tout, double Iglob, double windsp, double RHout, double cloud, double Tpipe, double pipeDiam, double window, double Plamp, bool doubleGlass, bool screenClosed, double lai) {
            // ---Set constants---
            double cScreen = 0.45;	//fractional reduction of the cover heat loss by a thermal screen
            double ScrAbsCan = 0.8;	//fraction of radiation absorption by the screen facing canopy and floor
            double ScrAbsCov = 0.8;	//fraction of radiation absorption by the screen facing the cover
            double epsScreen = 0.7;	//fraction of global radiation absorbed in the greenhouse

            const double UcovSingle = 6.0;	//U-value of the single cover(container glass)								-- W/m2K
            double Ucov = UcovSingle;	//U-value of the actual cover								-- W/m2K
            double EnergyAirCRH = 1.0;	//weights of the absorbed radiation in the crop energy balance
            double EnergyAirCO2 = 1.0;	
            double Tfloor = 15.0;		//floor temperature							[oC]
            double ventRate = 25.0;		//ventilation capacity per unit window opening
            double leakage = 0.00013;	//leakage ventilation per unit wind speed
            double CpAir = 1200.0;		//specific heat capacity of moist air 	    J/m3K       SpHeatCap Taken at T=const
            double HECairFloor = 10.0;	//heat exchange coef between air and floor	W/m2K
            double elevat = 30.0;		//elevation angle of the sun				[deg]
            double Rstomata = 300.0;	//stomatal resistance
            double CO2Ref = 1000.0;		//Reference CO2 level 						ppm

            // Cloud index 0..1 is scaled to 0..8 before the sky temperature call.
            double Tsky = Astro.TSky(Tout, cloud * 8.0);
            double abshumAir = Psychro.AbsHum(Tout, RHout);
            // Divides by lai, so lai must be above zero; at lai 1 f is 1.1*exp(-0.6), about 0.60,
            // and it rises towards 1.1 as lai grows.
            double f = 1.1 * Math.Exp(-0.6 / lai);	//LAI in standing crop as fraction of LAI in hanging crop
            // Example: 25 * 5 / 3600 gives about 0.0347 per second for a fully open window.
            double ventWindow = ventRate * 5.0 / 3600.0;	//ventilation by a fully opened window
            // Wind below 0.5 m/s is treated as 0.5, so leakage never drops to zero and the ppm
            // division in the loop keeps a positive vent.
            double ventLeak = leakage * Math.Max(windsp, 0.5);	//leakage ventilation
            double epsCrop = epsScreen * 0.5;
            double epsCover = epsScreen * 0.5;
            // Ventilation is the larger of leakage and window flow; the two are not added.
            vent = Math.Max(ventLeak, window * ventWindow);
            // Double glass lowers epsScreen, and with it the fractions absorbed by crop and cover.
            if (doubleGlass) {
                Ucov = 3.0;
                epsScreen = 0.6; //in dubbel glas is transmissie kas 10 % lager  
                epsCrop = epsCover = epsScreen * 0.5;
            }
            if (screenClosed) {
                // With a closed screen the cover U-value is cut by 45%, for example 6.0 becomes
                // 3.3 and 3.0 becomes 1.65.
                Ucov *= (1.0 - cScreen);
                epsCrop = epsCrop * ScrAbsCan;
                epsCover = epsCover * ScrAbsCov;
            }

            double fPipe = 3.14 * pipeDiam * 5.0 / 4.0;	//pipe surface area by unit of floor surface	m2.m-2

            double TairAve = Tair;
            double vapTr = 0.0;

            //
            // Estimate ave temperature between inside and outside to compute natural ventilation flow
            //
            int countBack = 0;    //Counts iterations to prevent endless loops
            // Starting rhAir at 10 makes the first pass unlikely to meet the stop test; rhAir then
            // rises 0.25 per pass, so reaching 100 takes 360 passes at most.
            rhAir = 10.0;   // just to make sure he loop will be executed min. once
            do {
                if (windsp < 4.0)   //resistance to mass and momentum transfer by the cover
                {
                    HECcovOut = (1.2 * windsp + 2.8);
                } else {
                    HECcovOut = 2.5 * Math.Pow(windsp, 0.8);
                }
                if (doubleGlass) {	//Ave temperature of massless air between inside and outside.
                    TairAve = ((UcovSingle + HECairCov) * Tair + vapTr * 2450000.0) / (UcovSingle + HECairCov);
                } else {
                    // Single glass weighs inside air, sky and outside air by their exchange
                    // coefficients; the double glass branch above uses only the inside air term.
                    TairAve = ((UcovSingle + HECairCov) * Tair + UcovSingle * Tsky + HECcovOut * Tout + vapTr * 2450000.0) / (2.0 * UcovSingle + HECcovOut + HECairCov);
                }
                if (screenClosed) {
                    TairAve = ((TairAve + Tout) / 2);
                }

                //
                // Energy balance for vapor uptake by the air in saturated conditions
                //
                Ppipe = Math.Max(0.0, (Tpipe - Tair) * fPipe * 8.0);   //Heat inputs
                double absorbedRadiation = Iglob * (epsCrop + epsCover) + Plamp * 0.55;
                double radiationCrop = f * ((Iglob * epsCrop + 0.3 * Plamp) * EnergyAirCRH + (Iglob * epsCover + 0.25 * Plamp) * EnergyAirCO2);
                // Throws when lai exceeds 5.2 and returns 0 when lai is 0.
                PgewasLat = Transpiration.LatentHeat(rhAir, lai, Tair, radiationCrop, ppm, TairAve, Math.Max(Tpipe, Tair), Tfloor);

                // Unit conversion from energy to vapour flow (for partial energy balance of this iteration loop)
                double vapourFlux = PgewasLat / 2.45E6;                                                                 // unit conversion from Watt to flow: kg m-2 s-1
                // Condensation is capped at 60% of the transpired vapour and never goes below
                // zero.
                vapTr = Math.Min(vapourFlux * 0.6, Math.Max(0.0, (Psychro.XVsatu(Tair) * rhAir / 100 - Psychro.XVsatu(TairAve)) * 0.0042));    // kg m-2 s-1 condensation by cooling in the upper layer

                // If condensation is operational the condensation density is determined by the latent heat, the energy balance is not in equilibrium    
                // Using a partial energy balance, the air heating is adjusted and using a story line the conditions are adjusted                          
                Xair = Psychro.AbsHum(Tair, rhAir);
                // Stops once ventilation plus condensation can remove the transpired vapour, or
                // once the air reaches saturation.
                if ((Xair - abshumAir) * vent + vapTr >= vapourFlux || rhAir >= 100.0) {
                    break;
                }

                //Xair is less than saturation deficit, rise rhAir (iteration) in combination with the adjusted temperature
                rhAir += 0.25;

                double PARcrop = Iglob * epsCrop + Plamp * 0.3; //PAR hanging crop only! All PAR increases CO2 uptake!                                                        
                double aPot = Photosynthesis.Assimilation(0.0, PARcrop, elevat, Math.Max(100.0, ppm), Tair, lai, Rstomata); // assim. of crop as affected by light and temperature
                double resp = Photosynthesis.Maintenance(Tair, lai);
                double aNet = aPot - resp;
                // Steady state air temperature from a balance of cover loss, ventilation, pipe
                // heat, transpiration, radiation and floor exchange; it uses the rhAir raised
                // above.
                Tair = ((Ucov + vent * CpAir) * Tout + Ppipe - PgewasLat + absorbedRadiation + HECairFloor * Tfloor) / (Ucov + vent * CpAir + HECairFloor);
                if (PARcrop > 0.0) {
                    // Doses to hold the 1000 ppm reference against ventilation with 400 ppm
                    // outside, plus net uptake; only when light reaches the crop.
                    Co2dose = Math.Max(0.0, vent * (CO2Ref - 400.0) * 1.8e-6 + aNet);
                    Co2dose = Math.Min(Co2dose, 5e-6);	//max in gr co2/m2gh/s       Mass/area/sec
                    // The dose is also limited in proportion to pipe heat, so without heating
                    // there is no CO2 dose.
                    Co2dose = Math.Min(Co2dose, Ppipe / 31.65e6 * 1.78);     //max in gr co2/m2gh/s       Mass/area/sec
                } else {
                    Co2dose = 0.0;
                }
                // Inverts the CO2 balance to a concentration with a 200 ppm floor; vent stays
                // above zero through the leakage minimum.
                ppm = Math.Max(200.0, (Co2dose - aNet) / (vent * 1.8e-6) + 400.0);
                countBack++;
                // Returns false after 1000 passes; fields then hold the values of the last pass.
                if (countBack > 1000) {
                    return false;
                }

            } while(true);

            // Cover heat loss is split between radiation, whose share falls from 80% in clear sky
            // to 20% under full cloud, and convection.
            double HTCgh = Ucov * (Tair - Tout);
            rCovOut = ((0.8 - 0.6 * cloud) * HTCgh);
            hCovOut = HTCgh - rCovOut;
            ventLat = ((Xair - abshumAir) * vent * 2300000.0);
            ventSens = ((Tair - Tout) * vent * CpAir);

            return true;
        }


        public double TempAir { get { return Tair; } }
        public double RHair { get { return rhAir; } }
        public double CO2conc { get { return ppm; } }
        /// <summary>
        /// Converts per second ventilation to per hour.
        /// </summary>
        public double Ventilation { get { return vent * 3600; } }
        public double Hcov { get { return hCovOut; } }
        public double Rcov { get { return rCovOut; } }
        public double VentSens { get { return ventSens; } }
        public double VentLat { get { return ventLat; } }
        public double Pheat { get { return Ppipe; } }
        public double TranspLat { get { return PgewasLat; } }
        public double CO2dose { get { return Co2dose; } }
    }
}
