/*
 * Loads the hype train prefab from an asset bundle and spawns it in front of the camera for a
 * hype-train request. Spawn calls EnsureLoaded, which caches the bundle and prefab in static
 * fields. It then reads the request's HypeTrainSourceDetails and builds one box per contributor,
 * padded to fill the track. It hands HypeTrain.StartHypeTrain start and stop points 10 units on
 * either side of the player. Box colours come from a SHA-256 hash of the name, so a given name
 * always gets the same colour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using ConnectorLib.JSON;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace PriroTia;

public static class HypeTrainHelper
{
	private static AssetBundle? s_bundle;
	private static GameObject? s_hypetrainPrefab;
	private static bool s_loaded;

	private static string ResolveBundlePath()
	{
		var candidates = new[]
			{
				Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", "evvetix.hypetrain"),
				Path.Combine(BepInEx.Paths.PluginPath, "PriroTia", "evvetix.hypetrain"),
				Path.Combine(BepInEx.Paths.PluginPath, "evvetix.hypetrain"),
			};
		// The first candidate that exists wins; if none exists, the assembly-directory path is
		// returned, so the load fails and that path is logged.
		return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
	}

	public static bool EnsureLoaded()
	{
	if (s_loaded && s_hypetrainPrefab != null) return true;

	// Ensure HypeTrainBoxData is resolvable by name in whatever assembly Unity looks up
	_ = new HypeTrainBoxData();

		var bundlePath = ResolveBundlePath();
		s_bundle = AssetBundle.LoadFromFile(bundlePath);
		if (s_bundle == null)
		{
			PriroTiaMod.Instance.Logger.LogError($"Failed to load Hype Train AssetBundle from {bundlePath}");
			return false;
		}

		s_hypetrainPrefab = s_bundle.LoadAsset<GameObject>("HypeTrain");
		if (s_hypetrainPrefab == null)
		{
			PriroTiaMod.Instance.Logger.LogError("Hype Train prefab not found in AssetBundle.");
			return false;
		}

		s_loaded = true;
		PriroTiaMod.Instance.Logger.LogInfo($"Loaded Hype Train AssetBundle from {bundlePath}");
		return true;
	}

	public static bool Spawn(EffectRequest request)
	{
		if (!EnsureLoaded() || s_hypetrainPrefab == null)
		{
			return false;
		}

		var player = GameHelper.Player;
		if (player == null)
		{
			return false;
		}

		var mainCam = Camera.main?.transform ?? Object.FindObjectOfType<Camera>()?.transform;
		if (mainCam == null)
		{
			return false;
		}

		if (request.sourceDetails is not HypeTrainSourceDetails sourceDetails)
		{
			return false;
		}

		// The spawn point is 0.1 to 1 unit along the camera's horizontal forward and 1 unit above
		// the camera.
		var offset = Random.Range(0.1f, 1f);
		var camFwd = mainCam.forward;
		var trainPosition = new Vector3(
			mainCam.position.x + camFwd.x * offset,
			mainCam.position.y + 1f,
			mainCam.position.z + camFwd.z * offset);

	var hypeTrain = Object.Instantiate(s_hypetrainPrefab, trainPosition, Quaternion.identity)
			.GetComponent<HypeTrain>();

		if (hypeTrain == null)
		{
			PriroTiaMod.Instance.Logger.LogError("Failed to instantiate Hype Train.");
			return false;
		}

		var playerPosition = player.transform.position;
		var forward = mainCam.TransformDirection(Vector3.forward);
		var startPosition = playerPosition + forward * 10f;
		var stopPosition = playerPosition - forward * 10f;
		var boxDataList = BuildBoxDataList(sourceDetails, startPosition, stopPosition);

		var trainMultiplier = 1f;
		// Speed grows by 0.1 per hype-train level and is capped at 10, e.g. level 5 gives 1.5 and
		// level 90 or higher gives 10.
		var levelBonus = sourceDetails.Level * 0.1f;
		var distancePerSecond = Mathf.Min(trainMultiplier + levelBonus, 10f);

		hypeTrain.StartHypeTrain(startPosition, stopPosition, boxDataList, player.transform, new HypeTrainOptions
		{
			max_bits_per_car = 100,
			distance_per_second = distancePerSecond,
		});

		return true;
	}

	private static HypeTrainBoxData[] BuildBoxDataList(HypeTrainSourceDetails sourceDetails, Vector3 startPosition, Vector3 stopPosition)
	{
		var boxes = new List<HypeTrainBoxData>();
		foreach (var contribution in sourceDetails.TopContributions ?? [])
		{
			boxes.Add(CreateBox(contribution));
		}

		// The last contributor gets a box of its own only when no top contribution shares its
		// UserID.
		if (sourceDetails.LastContribution != null &&
			!(sourceDetails.TopContributions?.Any(c => c.UserID == sourceDetails.LastContribution.UserID) ?? false))
		{
			boxes.Add(CreateBox(sourceDetails.LastContribution));
		}

		if (boxes.Count < 1)
		{
			boxes.Add(CreateDefaultBox("PriroTia"));
		}

		var distance = Vector3.Distance(startPosition, stopPosition);
		// Pads the train so it spans the track. With the 20-unit distance from Spawn this is
		// max(3, ceil(20/3) + 2) = 9 boxes; padding repeats existing names and colours in turn,
		// with no bits.
		var minBoxes = Mathf.Max(3, Mathf.CeilToInt(distance / 3f) + 2);
		var idx = 0;
		while (boxes.Count < minBoxes)
		{
			var template = boxes[idx % boxes.Count];
			boxes.Add(new HypeTrainBoxData
			{
				name = template.name,
				box_color = template.box_color,
				bit_amount = 0,
			});
			idx++;
		}

		return boxes.ToArray();
	}

	private static HypeTrainBoxData CreateBox(HypeTrainSourceDetails.Contribution contribution)
	{
		// The display name falls back to the login, then to a fixed placeholder; only bits
		// contributions put an amount on the box.
		var name = string.IsNullOrWhiteSpace(contribution.UserName) ? contribution.UserLogin : contribution.UserName;
		if (string.IsNullOrWhiteSpace(name))
		{
			name = "Viewer";
		}

		return new HypeTrainBoxData
		{
			name = name,
			box_color = ConvertUserNameToColor(name),
			bit_amount = contribution.Type == "bits" ? contribution.Total : 0,
		};
	}

	private static HypeTrainBoxData CreateDefaultBox(string name)
	{
		return new HypeTrainBoxData
		{
			name = name,
			box_color = ConvertUserNameToColor(name),
			bit_amount = 0,
		};
	}

	private static Color ConvertUserNameToColor(string userName)
	{
		using var sha = SHA256.Create();
		// The first three hash bytes become the red, green and blue channels.
		var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(userName));
		return new Color(hash[0] / 255f, hash[1] / 255f, hash[2] / 255f);
	}
}
