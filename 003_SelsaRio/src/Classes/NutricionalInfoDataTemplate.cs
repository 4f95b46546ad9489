/*
 * Turns a product's nutritional values into display rows, one per value in input order. Each row
 * holds a name, a formatted value string and two flags that mark it as the energy row or a normal
 * row.
 */
using RestaurantApp.Model;

namespace SelsaRio.Classes
{
    public class NutricionalInfoDataTemplate
    {
        #region Methods

        public static async Task<List<NutricionalInfoDataTemplate>> GetNutricionalInfoList(List<SectionProductNutritionalValue> nutricionalValues)
        {
            var list = new List<NutricionalInfoDataTemplate>();
            // A null input yields null rather than an empty list; an empty input yields an empty
            // list.
            if (nutricionalValues == null)
                return null;
            foreach (var item in nutricionalValues)
            {
                var nutrItem = new NutricionalInfoDataTemplate();
                // Exactly one flag is set per row: energy values get EnergyInfoVisibility, and all
                // other types get NormalInfoVisibility.
                if (item.ItemValueType == SectionProductNutritionalValue.ItemValueTypesEnum.Energia)
                {
                    nutrItem.EnergyInfoVisibility = true;
                }
                else
                {
                    nutrItem.NormalInfoVisibility = true;
                }
                nutrItem.Name = item.Name;
                nutrItem.Value = GetNutricionalValueString(item.Value, item.ItemValueType);
                list.Add(nutrItem);
            }
            return list;
        }

        private static string GetNutricionalValueString(decimal value, SectionProductNutritionalValue.ItemValueTypesEnum itemValueType)
        {
            var valueString = string.Empty;
            // Types with no rule below keep the plain value.ToString() in the current culture.
            valueString = value.ToString();
            if (itemValueType == SectionProductNutritionalValue.ItemValueTypesEnum.Energia)
            {
                // Energy keeps its decimals and swaps dots for commas, so 250.5 becomes "250,5
                // Kcal".
                valueString = (value.ToString() + " Kcal").Replace(".", ",");
            }
            if (itemValueType == SectionProductNutritionalValue.ItemValueTypesEnum.Gordura)
            {
                // Halves round away from zero, so 12.5 becomes "13 g" and -0.5 becomes "-1 g"; the
                // same rounding applies to the mg rule below.
                valueString = Convert.ToInt32(Math.Round(value, MidpointRounding.AwayFromZero)).ToString() + " g";
            }
            if (itemValueType == SectionProductNutritionalValue.ItemValueTypesEnum.ACGordos)
            {
                valueString = Convert.ToInt32(Math.Round(value, MidpointRounding.AwayFromZero)).ToString() + " mg";
            }

            return valueString;
        }

        #endregion

        #region Properties

        public string Name { get; set; }
        public string Value { get; set; }
        public bool EnergyInfoVisibility { get; set; }
        public bool NormalInfoVisibility { get; set; }
        #endregion
    }
}
