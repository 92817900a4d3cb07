/*
 * Turns application signal ids into names and back for WPF bindings, using a list set through
 * BaseTable; -1 stands for no signal and shows as "-".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Data;
using System.Globalization;


namespace Quavoria.DsCanDecoderLib.Utils
{
    public class BaseTableIdToNameConverter<T> : IValueConverter
        where T: BaseTableIdToNameType
    {
        protected List<T> m_baseTable;
        public List<T> BaseTable
        {
            get 
            {
                return m_baseTable;
            }
            set
            {
                m_baseTable = value;
            }
        }

        public BaseTableIdToNameConverter()
        {

        }

        /// <summary>
        /// The first entry with the id gives the name, e.g. with entries (-1,"-") and (5,"Speed"),
        /// 5 gives "Speed" and 7 gives "?"; a non-int value or a missing table also gives "?".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                int id = (int)value;
                if (id == -1)
                {
                    return "-";
                }

                IEnumerable<T> m = from el in m_baseTable where el.Id == id select el;
                if (m.Count() == 0)
                {
                    return "?";
                }
                return m.First<T>().Name;
            }
            catch
            {
            }
            return "?";

        }

        /// <summary>
        /// The first entry with that name gives its id; an unknown name, a non-string value or a
        /// missing table all map to -1.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string name = (string)value;
                if (name == "-")
                {
                    return -1;
                }
                IEnumerable<T> m = from el in m_baseTable where el.Name == name select el;
                if (m.Count() == 0)
                {
                    return -1;
                }
                return m.First<T>().Id;
            }
            catch
            {

            }
            return -1;
        }
    }
}
