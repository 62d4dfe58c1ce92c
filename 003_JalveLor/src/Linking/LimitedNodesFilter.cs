/*
 * Admits connecting nodes only up to the count of each Name and TypeId pair given at construction.
 * Matches claims a slot, and ShouldExit reports when every pair is full.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalveLor.Linking;

public class LimitedNodesFilter : INodeConnectFilter
{
	private readonly IReadOnlyCollection<NodeCounter> _nodeCounters;

	public LimitedNodesFilter(IEnumerable<NodeDescriptor> nodeDescriptors)
	{
		if (nodeDescriptors == null) throw new ArgumentNullException(nameof(nodeDescriptors));

		var groups = nodeDescriptors.GroupBy(nd => new {nd.Name, nd.TypeId});
		var counters = new List<NodeCounter>();
		foreach (var grouping in groups)
		{
			counters.Add(new NodeCounter
			{
				Name = grouping.First().Name,
				TypeId = grouping.First().TypeId,
				ExpectedCount = grouping.Count(),
			});
		}

		_nodeCounters = counters;
	}

	public virtual bool Matches(NodeDescriptor nodeDescriptor)
	{
		// An empty counter Name matches any name of that type. The first matching counter decides,
		// so a full one rejects the node even if a later counter would match. Example: two
		// descriptors ("A", 7) give ExpectedCount 2, so a third match returns false.
		var nodeCounter = _nodeCounters.FirstOrDefault(n =>
			n.TypeId == nodeDescriptor.TypeId && (string.IsNullOrEmpty(n.Name) || n.Name == nodeDescriptor.Name));

		if (nodeCounter == null)
			return false;

		return nodeCounter.TryIncrementCount();
	}

	public virtual bool ShouldExit()
	{
		return _nodeCounters.All(nc => nc.ExpectedCount == nc.Count);
	}

	private class NodeCounter
	{
		public string Name { get; set; }
		public int TypeId { get; set; }
		public int ExpectedCount { get; set; }
		public int Count { get; private set; }

		private readonly object _lock = new();

		public bool TryIncrementCount()
		{
			// The lock makes the check and the increment one step, so concurrent matches cannot
			// push Count past ExpectedCount.
			lock (_lock)
			{
				if (Count >= ExpectedCount)
					return false;

				Count++;
				return true;
			}
		}
	}
}
