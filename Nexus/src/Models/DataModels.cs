/*
 * Plain data classes describe devices, meters and meter providers, and a publisher layout made of
 * blocks of variables. Binary sizes roll up through three levels: each PublishVariable resolves
 * its DataType text to a Type and takes that type's marshalled size, each block sums its
 * variables, and PublisherModel sums its blocks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Nexus.Models
{
  public class DeviceModel
  {
    public string Device { get; set; }
    public string Firmware1 { get; set; }
    public string Firmware2 { get; set; }
    public string Firmware3 { get; set; }
    public string Firmware4 { get; set; }
    public string Firmware5 { get; set; }
    public string Firmware6 { get; set; }
    public string Firmware7 { get; set; }
    public string Firmware8 { get; set; }
    public string CommBootVersion { get; set; }
    public string CommRunTimeVersion { get; set; }
    public string DSPBootVersion { get; set; }
    public string DSPRunTimeVersion { get; set; }
  }

  public class MeterModel
  {
    public string Name { get; set; }
    public string Id { get; set; }
    public string MapFilename { get; set; }
    public List<String> SupportedModels { get; set; }
    public bool EnableFlicker { get; set; } = false;
    public bool ForceFlicker { get; set; } = false;
    public bool Default { get; set; } = false;
		public bool IgnoreCTPTRatios { get; set; } = false;
  }

  public class MeterProviderModel
  {
    public GenericObjectModel Provider { get; set; }
    public List<MeterModel> Models { get; set; }
  }

  public class GenericObjectModel
  {
    public string Name { get; set; }
    public string Id { get; set; }
    public bool Default { get; set; }
  }

  public class PublisherModel
  {
    public List<PublishVariablesBlock> VariablesBlocks { get; set; } = new List<PublishVariablesBlock>();
    
    [CLSCompliant(false)]
    public ushort TotalSize
    {
      get
      {
        ushort totalSize = 0;
        // The running sum is a ushort, so the total is limited to 0..65535; for example, blocks of
        // 4, 2 and 8 bytes give 14.
        VariablesBlocks.ForEach(i => totalSize += i.InBinarySize);
        return totalSize;
      }
    }

    public void AddVariablesBlock(PublishVariablesBlock block)
    {
      VariablesBlocks.Add(block);
    }
  }

  public class PublishVariablesBlock
  {
    public List<PublishVariable> Variables { get; set; } = new List<PublishVariable>();
    public string BlockName { get; set; }
    
    [CLSCompliant(false)]
    public ushort InBinarySize
    {
      get
      {
        ushort total = 0;
        // Variables named System.Int32 and System.Single each contribute 4, giving 8; unresolved
        // types contribute 0.
        Variables.ForEach(i => total += i.InBinarySize);
        return total;
      }
    }

    [CLSCompliant(false)]
    public ushort StartingRegister { get; set; }
    
    public void AddVariable(PublishVariable var)
    {
      Variables.Add(var);
    }
  }

  public class PublishVariable
  {
    public string DataType { get; set; }

    [CLSCompliant(false)]
    public ushort InBinarySize
    {
      get
      {
        // A DataType that is null, unknown or malformed leaves MappedType null, so the variable
        // counts as zero bytes instead of failing the totals.
        if (MappedType == null)
        {
          return 0;
        }

        // Marshal.SizeOf gives the unmanaged size, for example 8 for System.Double.
        return Convert.ToUInt16(Marshal.SizeOf(this.MappedType));
      }
    }

    /// <summary>
    /// The type is resolved again on every read and is never cached, so changing DataType takes
    /// effect immediately.
    /// </summary>
    public Type MappedType
    {
      get
      {
        Type type = null;
        try
        {
          // Type.GetType returns null for names it cannot find and throws on a null name; a thrown
          // error is traced and also ends as null.
          type = Type.GetType(DataType);
        }
        catch (Exception ex)
        {
          Trace.TraceError(ex.Message);
        }

        return type;
      }
    }

    public string Origin { get; set; }
    
    public float Scale { get; set; }
    
    public bool Swap { get; set; }
  }
}
