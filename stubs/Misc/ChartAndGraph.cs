// Stands in for the Chart And Graph plug-in: a graph chart whose data source holds the points of each category
// (nothing is drawn).
using System.Collections.Generic;
using UnityEngine;

namespace ChartAndGraph
{
	public class GraphChartBase : MonoBehaviour
	{
		readonly GraphData dataSource = new GraphData();

		public GraphData DataSource { get { return dataSource; } }
	}

	public class GraphData
	{
		readonly Dictionary<string, List<Vector2>> points = new Dictionary<string, List<Vector2>>();

		/// <summary>
		/// Empty here; in Chart And Graph, EndBatch applies batched changes.
		/// </summary>
		public void StartBatch() { }
		public void EndBatch() { }

		public void ClearCategory(string category) {
			points.Remove(category);
		}

		public void AddPointToCategory(string category, double x, double y, double pointSize = -1) {
			if (!points.ContainsKey(category)) points[category] = new List<Vector2>();
			points[category].Add(new Vector2((float)x, (float)y));
		}

		public int GetPointCount(string category) {
			return points.ContainsKey(category) ? points[category].Count : 0;
		}

		public Vector2 GetPoint(string category, int index) {
			return points[category][index];
		}
	}
}
