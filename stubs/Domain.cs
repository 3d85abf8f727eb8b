// Stand-in for the domain framework's base class, which can't be had. It adds no public field or
// read-write property, since XmlSerializer would read and write them.
using System;
using System.Reflection;
using System.Text;
using GALRENO.Persistence;

namespace GALRENO.Modules.Domain
{
	public class DomainObject
	{
		/// <summary>
		/// A line for each text field longer than its DatabaseRules MaxLength; empty when all fit.
		/// </summary>
		public string CheckFieldLengths()
		{
			StringBuilder message = new StringBuilder();
			foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				DatabaseRulesAttribute rules = (DatabaseRulesAttribute) Attribute.GetCustomAttribute(field, typeof(DatabaseRulesAttribute));
				string text = field.GetValue(this) as string;
				if (rules != null && rules.MaxLength > 0 && text != null && text.Length > rules.MaxLength)
				{
					message.AppendLine(field.Name + " exceeds " + rules.MaxLength + " characters");
				}
			}
			return message.ToString();
		}
	}
}
