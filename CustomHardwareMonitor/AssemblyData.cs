/*
 * Keeps a name together with two lists of string and Type pairs. AddValueControl appends to
 * ValueTypes and AddMoveControl appends to MoveTypes. Neither method checks its input, so
 * duplicates and nulls are kept in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.Remoting.Messaging;
using System.Security.AccessControl;

namespace CustomHardwareMonitor
{
    internal class AssemblyData
    {
        internal string Name;
        internal List<Tuple<string, Type>> ValueTypes = new List<Tuple<string, Type>>();
        internal List<Tuple<string, Type>> MoveTypes = new List<Tuple<string, Type>>();
        internal AssemblyData(string name)
        {
            Name = name;
        }
        internal void AddValueControl(Tuple<string, Type> AddData)
        {
            ValueTypes.Add(AddData);
        }
        internal void AddMoveControl(Tuple<string, Type> AddData)
        {
            MoveTypes.Add(AddData);
        }

    }
}
