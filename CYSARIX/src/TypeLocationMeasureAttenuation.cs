/*
 * Describes a measurement location as a Types value plus a display name. ToString returns the
 * name, so any string formatting of an instance shows the label.
 */
using System;

namespace CYSARIX
{
    public struct TypeLocationMeasureAttenuation
    {
        public String Name;
        public Types Type;

        public override String ToString()
        {
            return Name;
        }
        /// <summary>
        /// Both fields are public and mutable. A default instance has a null Name, so its ToString
        /// returns null.
        /// </summary>
        public TypeLocationMeasureAttenuation(Types type, String name)
        {
            this.Type = type;
            this.Name = name;
        }

        /// <summary>
        /// These are two predefined locations. Assigning one to a variable copies the struct, so
        /// edits to that copy leave the static unchanged.
        /// </summary>
        public static TypeLocationMeasureAttenuation ReferencePoint = new TypeLocationMeasureAttenuation(Types.ReferencePoint, "Опорная точка");
        public static TypeLocationMeasureAttenuation ControlPoint = new TypeLocationMeasureAttenuation(Types.ControlPoint, "Контрольная точка");

        public enum Types
        {
            ReferencePoint,
            ControlPoint
        }
    }
}
