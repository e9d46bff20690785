/*
 * Collects every result series of a water model run and writes their summaries into a GEM XML
 * document. The constructor creates each series once through add or addSolution, which also files
 * it by its OutputType: flows go to totals, and states and concentrations go to means. The model
 * fills the public series during the run. SaveGEM then walks totals before means, writing one
 * output parameter per series under the node given to the constructor, and saves the document that
 * owns it.
 */
using System.Collections.Generic;
using System.Xml;
using ElreNia;

namespace WaterModeldll
{
    /// <summary>
    /// All result series of a run. Output.Datenum must be set before it is created.
    /// </summary>
    public class Outputs
    {
        /// <summary>
        /// SaveGEM writes under this node and then saves its whole owner document, so everything
        /// else in that document goes to the file as well.
        /// </summary>
        private XmlNode root;
        // Flows are saved as their total over the run, concentrations and states as their mean.
        private List<Output> totals = new List<Output>();
        /// <summary>
        /// Both lists follow the order of the add calls in the constructor, which is the order
        /// SaveGEM writes them in.
        /// </summary>
        private List<Output> means = new List<Output>();

        /// <summary>
        /// Each field is set once in the constructor; the model records into the series through
        /// these public fields.
        /// </summary>
        public Output SystemStart, SystemEnd, DrainRecl, ResUptake, Transpiration, ForGrowth, Leakage, Drain,
            OverflowDraintank, Discharge, FlushFilter, FilterDischarge, DrainDischarge, RainToBasin, ToOsmosisTank,
            SystemIn, SystemOut, CondensToBasin, UsedBasin, UsedSurf, UsedGround, UsedTap, UsedOsmosis, TotalSource,
            ResSupply, Precipitation, Radiation, NDischarged, Datenum, GrowStage, SpTair, Tair, Tout, SpDrain,
            CapBasin, CapSubstrate, CapDraintank, CapTapwaterTank, CapOsmosisTank, EcSupply, EcSubstrate, EcDraintank;
        /// <summary>
        /// Per-element series. Their non-null element outputs are registered one by one, so SaveGEM
        /// writes one output parameter per element, not one per solution.
        /// </summary>
        public SolutionOutput ConcMixtank, ConcSubstrate, ConcDraintank, ElementsDischarged;

        /// <summary>
        /// Only the OutputType passed in each call decides between sum and mean. A flow in a unit
        /// such as J/cm2 or kg/m2 (Radiation, NDischarged) is still summed.
        /// </summary>
        public Outputs(XmlNode node, Model model)
        {
            root = node;
            SystemStart = add("SystemStart", OutputType.flow, "l/m2", "Water in mix tank, medium and drain tank at the start");
            SystemEnd = add("SystemEnd", OutputType.flow, "l/m2", "Water in mix tank, medium and drain tank at the end");
            DrainRecl = add("DrainRecl", OutputType.flow, "l/m2", "Drain water recycled to the mix tank");
            ResUptake = add("ResUptake", OutputType.flow, "l/m2", "Water taken up by the crop");
            Transpiration = add("Transpiration", OutputType.flow, "l/m2", "Crop transpiration");
            ForGrowth = add("ForGrowth", OutputType.flow, "l/m2", "Water taken up for growth");
            Leakage = add("Leakage", OutputType.flow, "l/m2", "Leakage from the medium");
            Drain = add("Drain", OutputType.flow, "l/m2", "Drain from the medium");
            OverflowDraintank = add("OverflowDraintank", OutputType.flow, "l/m2", "Overflow of the drain tank");
            Discharge = add("Discharge", OutputType.flow, "l/m2", "Total discharge");
            FlushFilter = add("FlushFilter", OutputType.flow, "l/m2", "Water used to flush the filter");
            FilterDischarge = add("FilterDischarge", OutputType.flow, "l/m2", "Filter flush water discharged");
            DrainDischarge = add("DrainDischarge", OutputType.flow, "l/m2", "Drain tank water discharged");
            RainToBasin = add("RainToBasin", OutputType.flow, "l/m2", "Rain caught in the basin");
            ToOsmosisTank = add("ToOsmosisTank", OutputType.flow, "l/m2", "Water from reverse osmosis");
            SystemIn = add("SystemIn", OutputType.flow, "l/m2", "Water taken from the sources");
            SystemOut = add("SystemOut", OutputType.flow, "l/m2", "Water leaving the system");
            CondensToBasin = add("CondensToBasin", OutputType.flow, "l/m2", "Condensate recycled to the basin");
            UsedBasin = add("UsedBasin", OutputType.flow, "l/m2", "Water used from the basin");
            UsedSurf = add("UsedSurf", OutputType.flow, "l/m2", "Surface water used");
            UsedGround = add("UsedGround", OutputType.flow, "l/m2", "Ground water used");
            UsedTap = add("UsedTap", OutputType.flow, "l/m2", "Tap water used");
            UsedOsmosis = add("UsedOsmosis", OutputType.flow, "l/m2", "Osmosis water used");
            TotalSource = add("TotalSource", OutputType.flow, "l/m2", "Water used from all sources");
            ResSupply = add("ResSupply", OutputType.flow, "l/m2", "Supply from the mix tank");
            Precipitation = add("Precipitation", OutputType.flow, "mm", "Precipitation");
            Radiation = add("Radiation", OutputType.flow, "J/cm2", "Global radiation outside");
            NDischarged = add("NDischarged", OutputType.flow, "kg/m2", "Nitrogen discharged");
            // Datenum, GrowStage and the setpoints are states, so what is saved for them is their
            // mean over the run. For Datenum that is the mean serial date, not a start or end
            // date.
            Datenum = add("Datenum", OutputType.state, "d", "Serial date");
            GrowStage = add("GrowStage", OutputType.state, "-", "Growth stage of the crop");
            SpTair = add("SpTair", OutputType.state, "oC", "Setpoint air temperature");
            Tair = add("Tair", OutputType.state, "oC", "Greenhouse air temperature");
            Tout = add("Tout", OutputType.state, "oC", "Outside air temperature");
            SpDrain = add("SpDrain", OutputType.state, "-", "Drain fraction of the supply");
            CapBasin = add("CapBasin", OutputType.state, "l/m2", "Water in the basin");
            CapSubstrate = add("CapSubstrate", OutputType.state, "l/m2", "Water in the medium");
            CapDraintank = add("CapDraintank", OutputType.state, "l/m2", "Water in the drain tank");
            CapTapwaterTank = add("CapTapwaterTank", OutputType.state, "l/m2", "Water in the tap water tank");
            CapOsmosisTank = add("CapOsmosisTank", OutputType.state, "l/m2", "Water in the osmosis tank");
            // EC series have conc type, so they land in means together with the states.
            EcSupply = add("EcSupply", OutputType.conc, "mS/cm", "EC of the supply");
            EcSubstrate = add("EcSubstrate", OutputType.conc, "mS/cm", "EC of the medium");
            EcDraintank = add("EcDraintank", OutputType.conc, "mS/cm", "EC of the drain tank");
            ConcMixtank = addSolution("ConcMixtank", OutputType.conc, "mmol/l", "concentration in the mix tank");
            ConcSubstrate = addSolution("ConcSubstrate", OutputType.conc, "mmol/l", "concentration in the medium");
            ConcDraintank = addSolution("ConcDraintank", OutputType.conc, "mmol/l", "concentration in the drain tank");
            // ElementsDischarged is the only solution series of flow type. Its element outputs go
            // to totals, while those of the three Conc series go to means.
            ElementsDischarged = addSolution("ElementsDischarged", OutputType.flow, "kg/m2", "discharged");
        }

        /// <summary>
        /// Creates one series and files it by type: flow goes to totals, and any other type goes to
        /// means.
        /// </summary>
        private Output add(string name, OutputType type, string unit, string description)
        {
            Output output = new Output(name, type, unit, description);
            (type == OutputType.flow ? totals : means).Add(output);
            return output;
        }

        private SolutionOutput addSolution(string name, OutputType type, string unit, string description)
        {
            // The solution output builds its own per-element series. Entries left null in elements
            // are skipped, so those elements are never saved.
            SolutionOutput solutionOutput = new SolutionOutput(name, type, unit, description);
            foreach (Output output in solutionOutput.elements)
                if (output != null)
                    (type == OutputType.flow ? totals : means).Add(output);
            return solutionOutput;
        }

        /// <summary>
        /// Writes each series under output in the GEM document, a flow as its total and a
        /// concentration or state as its mean, and saves the document to fileName.
        /// </summary>
        public void SaveGEM(string fileName)
        {
            // Each write adds an output parameter with the series' name, unit and description. Its
            // value comes from Sum for the flows and from Mean for the others.
            foreach (Output output in totals)
                write(output, output.Sum);
            foreach (Output output in means)
                write(output, output.Mean);
            // Nothing reaches the disk before this line, and the document written is the whole
            // owner document, not only root.
            root.OwnerDocument.Save(fileName);
        }

        private void write(Output output, double value)
        {
            // The 0 is only the default handed to XmlParameter; the real value is set on the next
            // line, before WriteXml.
            XmlParameter par = new XmlParameter(root, "output", output.Name, 0, output.Unit, output.Description);
            par.AsDouble = value;
            par.WriteXml();
        }
    }
}
