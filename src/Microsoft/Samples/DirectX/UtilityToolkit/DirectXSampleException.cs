/*
 * Defines the errors raised when Direct3D setup fails: a general base exception plus one subclass
 * each for finding no compatible device, creating or resetting the device, and creating or
 * resetting the objects that depend on it. Every subclass derives from DirectXSampleException, so
 * one catch of that type handles all of them, while a narrower catch can pick out a single stage.
 * Each subclass has a fixed message and an overload that keeps the underlying exception as
 * InnerException.
 */
using System;

namespace Microsoft.Samples.DirectX.UtilityToolkit
{
    /// <summary>
    /// General purpose exception (used by D3D)
    /// </summary>
    public class DirectXSampleException : ApplicationException
    {
        public DirectXSampleException( string message )
            :
            base( message ) {}
        
        /// <summary>
        /// Keeps the original failure as InnerException so its details and stack trace survive
        /// being rethrown as this type.
        /// </summary>
        public DirectXSampleException( string message, Exception inner )
            :
            base( message, inner ) {}
    }

    /// <summary>
    /// Could not find a compatible device exception for D3D
    /// </summary>
    public class NoCompatibleDevicesException : DirectXSampleException
    {
        /// <summary>
        /// The parameterless form carries only the fixed message; use the inner overload when a
        /// lower-level exception caused the failure.
        /// </summary>
        public NoCompatibleDevicesException()
            :
            base( "Could not find any compatible Direct3D devices." ) {}
        
        public NoCompatibleDevicesException( Exception inner )
            :
            base( "Could not find any compatible Direct3D devices.", inner ) {}
    }

    /// <summary>
    /// Could not create the device exception for D3D
    /// </summary>
    public class CreatingDeviceException : DirectXSampleException
    {
        public CreatingDeviceException()
            :
            base( "Failed creating the Direct3D device." ) {}
        
        public CreatingDeviceException( Exception inner )
            :
            base( "Failed creating the Direct3D device.", inner ) {}
    }

    /// <summary>
    /// Could not reset the device exception for D3D
    /// </summary>
    public class ResettingDeviceException : DirectXSampleException
    {
        /// <summary>
        /// Kept apart from the creation failure so a caller can tell a failed reset of an existing
        /// device from a device that was never made.
        /// </summary>
        public ResettingDeviceException()
            :
            base( "Failed resetting the Direct3D device." ) {}
        
        public ResettingDeviceException( Exception inner )
            :
            base( "Failed resetting the Direct3D device.", inner ) {}
    }

    /// <summary>
    /// Could not create the device objects exception for D3D
    /// </summary>
    public class CreatingDeviceObjectsException : DirectXSampleException
    {
        public CreatingDeviceObjectsException()
            :
            base( "Failed creating Direct3D device objects." ) {}
        
        public CreatingDeviceObjectsException( Exception inner )
            :
            base( "Failed creating Direct3D device objects.", inner ) {}
    }

    /// <summary>
    /// Could not reset the device objects exception for D3D
    /// </summary>
    public class ResettingDeviceObjectsException : DirectXSampleException
    {
        public ResettingDeviceObjectsException()
            :
            base( "Failed resetting Direct3D device objects." ) {}
        
        public ResettingDeviceObjectsException( Exception inner )
            :
            base( "Failed resetting Direct3D device objects.", inner ) {}
    }
}
