/*
 * Property attribute that stores one string, given at construction, in varname.
 */
using UnityEngine;


public class ArrayElementTitleAttribute : PropertyAttribute
{
    public readonly string varname;
    public ArrayElementTitleAttribute(string elementTitleVar) {
        varname = elementTitleVar;
    }
}
