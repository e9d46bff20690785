/*
 * Declares the enumerations shared by the water model: storage kinds, solution elements,
 * evaporation methods, crops, discharge and supply strategies, output kinds, cultivation systems
 * and water sources.
 */
using System.Xml.XPath;
using ElreNia;


namespace WaterModeldll
{
	/// <summary>
	/// Member names are used as text in XML paths, since Storage reads "storage/" plus the name, so
	/// renaming a member changes which settings are read.
	/// </summary>
	public enum StorageType
	{
		mixtank,
		medium,
		draintank,
		basin,
		tapwatertank,
		surfacewater,
		groundwater,
		osmosistank,
	}

	/// <summary>
	/// CropUptake indexes its arrays by these members cast to int, so reordering changes which slot
	/// each element occupies.
	/// </summary>
	public enum ElementType
	{
		NH4,
		NO3,
		K,
		Na,
		Cl,	
		P,
		Ca,
		Mg,
		SO4,
		HCO3,
		Fe,
		Mn,
		Zn,
		B,
		Cu
	}

	public enum EvaporationType
	{
		kassim,
		degraaf,
		daily
	}

	public enum CropName
	{
		alstroemeria,
		aubergine,
		bladgewassen,
		cymbidium,
		ficus,
		freesia,
		gerbera,
		hippeastrum,
		kalanchoe,
		komkommer,
		paprika,
		phalaenopsis,
		radijs,
		roos,
		sla,
		tomaat,
		chrysant,
		opkweek,
		orchidee,
	}

	public enum DischargeStrategy
	{
		none,
		draintankFull,
		draintankFrac,
		dailyNaInput,
		dailyDrain
	}

	public enum OutputType
	{
		flow,
		conc,
		state
	}

	public enum CultivationSystem
	{
		substrate,
		soil
	}

	public enum SupplyStrategy
	{
		substrate,
		ground
	}

	public enum WaterType
	{
		condenswater,
		rainwater,
		osmosiswater,
		surfacewater,
		tapwater,
		groundwater,
	}
}
