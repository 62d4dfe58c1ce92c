/*
 * Provides radar queries: the strongest reflection point inside a sphere, whether that point
 * counts as an object, and whether the radar is connected. Sphere queries go to the radar node,
 * while the availability check and the component info use the main node. Readiness is always
 * reported as available without asking the mower.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4
{
	/// <inheritdoc />
	public class Radar : NoCacheComponentBase, IRadar, IComponentReady
	{
		private const string GetStrongestSpherePointMessage = "RadarRaw.GetStrongestSpherePoint(x:{0},y:{1},z:{2},radius:{3})";
		private const string RadarGetAvailable = "Radar.GetAvailable()";
		private const string RadarAvailableValue = "available";

		private const string XValue = "x";
		private const string YValue = "y";
		private const string ZValue = "z";
		private const string SnrValue = "snr";
		private const string NoiseValue = "noise";

		private readonly MowerNode _radarNode;
		private readonly MowerNode _mainNode;

		/// <inheritdoc />
		public Radar(SendHelper sendHelper, MowerNode radarNode, MowerNode mainNode) : base(sendHelper)
		{
			_radarNode = radarNode;
			_mainNode = mainNode;
			// Component info is created once here, with caching off and an unlimited expiry.
			ComponentInfo = new RadarComponent(mainNode, sendHelper, false, TimeSpan.MaxValue);
		}

		/// <inheritdoc />
		public IComponentInfo ComponentInfo { get; }

		/// <inheritdoc />
		public async Task<StrongestSphereData> GetStrongestSpherePoint(int x, int y, int z, int radius)
		{
			// Each field keeps its default when its key is absent from the reply, so an empty
			// reply returns an all-default object rather than null.
			var sphereData = new StrongestSphereData();
			var response = await SendHelper.GetAll(string.Format(GetStrongestSpherePointMessage, x, y, z, radius), _radarNode);
			if (response.TryGetValue(XValue, out var xValue))
			{
				sphereData.XCoordinate = Convert.ToInt32(xValue.Value);
			}

			if (response.TryGetValue(YValue, out var yValue))
			{
				sphereData.YCoordinate = Convert.ToInt32(yValue.Value);
			}

			if (response.TryGetValue(ZValue, out var zValue))
			{
				sphereData.ZCoordinate = Convert.ToInt32(zValue.Value);
			}

			if (response.TryGetValue(SnrValue, out var snrValue))
			{
				sphereData.Snr = Convert.ToUInt16(snrValue.Value);
			}

			if (response.TryGetValue(NoiseValue, out var noiseValue))
			{
				sphereData.Noise = Convert.ToUInt16(noiseValue.Value);
			}

			return sphereData;
		}

		/// <inheritdoc />
		public async Task<bool?> GetIfObjectStrongestSphere(int x, int y, int z, int radius)
		{
			var sphere = await GetStrongestSpherePoint(x, y, z, radius);
			if (sphere != null)
			{
				// Only a positive X or Y counts as an object. A point at or below zero on both
				// axes, including the all-default result of an empty reply, gives false, and Z
				// plays no part.
				if ((sphere.XCoordinate > 0) || (sphere.YCoordinate > 0))
					return true;
				
				return false;
			}
			else
			{
				return null;
			}
		}

		/// <inheritdoc />
		public async Task<bool> GetRadarConnected()
		{
			// A null availability reply is reported as not connected.
			return (await SendHelper.GetNullableBoolean(RadarGetAvailable, RadarAvailableValue, _mainNode, false)).GetValueOrDefault();
		}

		/// <inheritdoc />
		public Task<Enumerations.ReadyState> GetReadyState()
		{
			return Task.FromResult(Enumerations.ReadyState.Available);
		}
	}
}
