/*
 * Returns the name label of every VM the session lists, in VM.get_all order, with no filtering, so
 * repeated names appear repeatedly.
 */
using System;
using System.Collections.Generic;
using XenAPI;
using Chronophasia.data;

namespace Chronophasia
{
    public class VirtualMachineUtil
    {
        public static List<String> GetVmNames(Session session)
        {
            List<String> virtualMachines = new List<String>();

            List<XenRef<VM>> vmRefs = VM.get_all(session);
            foreach(XenRef<VM> vmRef in vmRefs)
            {
                virtualMachines.Add(VM.get_name_label(session, vmRef));
            }
            return virtualMachines;
        }
    }
}
