/*
 * Runs a boat's droppable anchor over Mirror networking, along with the sagging chain drawn
 * between the boat and the anchor. Each frame, Update reads the press flag that AnchorBase sets.
 * The first press spawns an anchor on the server, and a later press starts pulling it back.
 * Clients get the spawned anchor's netId through an Rpc and wait until that object exists locally.
 * The hasBeenLaunch, isReturning and currentSag SyncVars decide which of collision, return and
 * tension run each frame. UpdateLine then turns currentSag into a curve that stays above the
 * ground.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Vector3 = UnityEngine.Vector3;

public class Anchor : NetworkBehaviour //anchor in the boat
{
    [Header("References")]
    [SerializeField] private GameObject anchor;
    [SerializeField] private AnchorBase anchorBase;

	public GameObject currentAnchor;

	[Header("Launch Settings")]
    [SerializeField] private Transform spawnPosition;
    [SerializeField] private GameObject anchorPrefab;

	[Header("Anchor Settings")]
	public float launchForce = 15f;
	public float maxDistance = 30f;
	public float returnSpeed = 25f;

	public float pullForce = 5f;

	[Header("Return Settings")]
	public float returnTensionSpeed = 5f;

	[Header("Line Settings")]
	private LineRenderer line;
	public int lineSegments = 25;
	public float lineSag = 2f;
	public float lineHeightOffset = 0.1f;
	public LayerMask groundLayer;

	[Header("SyncVar")]
	[SyncVar]
	public bool hasBeenLaunch;
    [SyncVar]
    private bool isReturning;

    [SyncVar]
    private float currentSag;


    #region Mirror

    /// <summary>
    /// Copies under a FakeBoat lose this component, so they never spawn or draw an anchor. On the
    /// server, the anchor is launched as soon as the boat starts.
    /// </summary>
    private void Start()
    {
		//Ignore if its fakeBoat
		if(GetComponentInParent<FakeBoat>())
		{
			Destroy(this);
			return;
		}

		anchorBase = GetComponentInChildren<AnchorBase>();
		line = GetComponent<LineRenderer>();
        // The LineRenderer needs this many points before UpdateLine calls SetPosition for indices
        // 0 to lineSegments-1.
        line.positionCount = lineSegments;

        currentSag = lineSag;

		if (isServer) CmdLaunch();
	}

	private void OnDestroy()
	{
		Destroy(currentAnchor);
	}

	#endregion

	private void Update()
	{
		UpdateLine();

		// AnchorBase.Interact raises this flag. Clearing it below means each press acts only once:
		// the first press launches, and a later press starts the return.
		if (anchorBase.isPressed)
		{
			if (!hasBeenLaunch)
			{
				CmdLaunch();
				
			}
			else if (!isReturning)
			{
				CmdStartReturn();
			}

			anchorBase.isPressed = false;
		}



		if (hasBeenLaunch) CheckLineCollision();
		if (isReturning) ReturnToSpawn();

		UpdateLineTension();
    }


    #region Commands & Rpc

    /// <summary>
    /// Launch the anchor
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdLaunch()
	{
		// A second launch replaces any anchor that is still spawned, so only one exists at a time.
		if (currentAnchor != null) NetworkServer.Destroy(currentAnchor.gameObject);

		hasBeenLaunch = true;
		currentSag = lineSag;

		//Override the transform to align with last boat position
		currentAnchor = Instantiate(anchorPrefab, spawnPosition.position, Quaternion.identity);

		// The anchor is spawned with the calling client's connection as its owner.
		NetworkServer.Spawn(currentAnchor, connectionToClient);
		RpcLinkAnchor(currentAnchor.GetComponent<NetworkIdentity>().netId);

		// Desactivate the anchor
		RpcSetAnchorActive(false);
	}
	[ClientRpc]
	private void RpcLinkAnchor(uint netId)
	{
		// Start a Coroutine
		StartCoroutine(WaitForAnchor(netId));
	}

	/// <summary>
	/// The Rpc can arrive before the client has spawned the anchor. This loop checks once per frame
	/// until the netId shows up in NetworkClient.spawned.
	/// </summary>
	IEnumerator WaitForAnchor(uint netId)
	{
		NetworkIdentity anchorObject = null;

		// Wait for the anchor object tp spawn
		while (!NetworkClient.spawned.TryGetValue(netId, out anchorObject)) yield return null;

		currentAnchor = anchorObject.gameObject;
	}


	/// <summary>
	/// The boat-mounted anchor model is hidden while a spawned anchor is out, and shown again once
	/// it is retrieved.
	/// </summary>
	[ClientRpc]
	private void RpcSetAnchorActive(bool _active)
	{
		// Show or hide the anchor on the boat
		if (anchor != null)
		{
			anchor.SetActive(_active);
		}
	}


	/// <summary>
	/// Start to return the anchor
	/// </summary>
	[Command(requiresAuthority = false)]
	private void CmdStartReturn()
	{
        isReturning = true;
		if (currentAnchor != null) RpcDisableAnchorRB(currentAnchor.GetComponent<NetworkIdentity>());

    }
	[ClientRpc]
	private void RpcDisableAnchorRB(NetworkIdentity id)
	{
        //Remove rigidbody and collider
        Destroy(id.gameObject.GetComponent<Rigidbody>());
		// Removing the Rigidbody and disabling every child collider leaves ReturnToSpawn's
		// MoveTowards as the only thing moving the anchor.
		foreach(Collider c in id.gameObject.GetComponentsInChildren<Collider>()) c.enabled = false;
	}

	/// <summary>
	/// Destroy the anchor
	/// </summary>
	[Command(requiresAuthority = false)]
	private void CmdDestroyAnchor()
	{
		if (currentAnchor != null)
		{
			NetworkServer.Destroy(currentAnchor);
			Destroy(currentAnchor);
			currentAnchor = null;
		}
	}

	#endregion


	/// <summary>
	/// Check if there is a collision between the line and the terrain
	/// </summary>
	private void CheckLineCollision()
	{
		// Walks each chain segment. The first segment whose raycast hits a Terrain moves the
		// anchor to that point, raised by 1.5 units.
		for (int i = 0; i < line.positionCount - 1; i++)
		{
			Vector3 start = line.GetPosition(i);
			Vector3 segment = line.GetPosition(i + 1) - start;
			float length = segment.magnitude;
			RaycastHit hit;

			if (Physics.Raycast(start, segment.normalized, out hit, length))
			{
                if (hit.collider.gameObject.GetComponent<Terrain>())
				{
					Vector3 collisionPoint = hit.point;
					collisionPoint.y += 1.5f;
					currentAnchor.transform.position = collisionPoint;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Move the anchor to the spawn position
	/// </summary>
	private void ReturnToSpawn()
	{
        if (currentAnchor == null)
        {
            return;
        }

        // The anchor moves at most returnSpeed units per second toward the spawn point. At 25 and
        // 60 fps, that is about 0.42 units per frame.
        currentAnchor.transform.position = Vector3.MoveTowards(currentAnchor.transform.position, spawnPosition.position, returnSpeed * Time.deltaTime);

        // Once the anchor is within 0.2 units, it is destroyed and every state value is reset, so
        // the next press launches again.
        if (Vector3.Distance(currentAnchor.transform.position, spawnPosition.position) < 0.2f)
        {

			CmdDestroyAnchor();

            isReturning = false;
            hasBeenLaunch = false;
            currentSag = lineSag;

            // Reactivate the anchor
            RpcSetAnchorActive(true);
        }
    }


    /// <summary>
    /// Update the visual of the anchor's chain
    /// </summary>
    private void UpdateLine()
	{
		if (!line)
		{
            Debug.Log("no line");
		}

		if (!line) return;

		if (currentAnchor == null)
		{
			for (int i = 0; i < lineSegments; i++)
			{
				line.SetPosition(i, spawnPosition.position);
			}
		}

		else
        {
            Vector3 startPosition = spawnPosition.position;
            Vector3 endPosition = currentAnchor.transform.position;

            for (int i = 0; i < lineSegments; i++)
            {
                // t runs from 0 at the boat to 1 at the anchor. With 25 segments, the step is
                // 1/24.
                float t = i / (float)(lineSegments - 1);
                Vector3 currentPoint = CalculateCurvePoint(startPosition, endPosition, t);

                currentPoint = AdjustPositionAboveGround(currentPoint);

                line.SetPosition(i, currentPoint);
            }
        }
	}

	private Vector3 CalculateCurvePoint(Vector3 start, Vector3 end, float t)
	{
		Vector3 linearPoint = Vector3.Lerp(start, end, t);
		float distance = Vector3.Distance(start, end);

		float sagFactor = Mathf.Sin(t * Mathf.PI);
		float dynamicSag = currentSag * sagFactor;

		// The sine and the parabola both peak at the middle of the chain. At t=0.5 and
		// currentSag=2 the drop is 2 units; at t=0.25 it is about 0.707·0.75·2 ≈ 1.06 units.
		float sag = 4f * dynamicSag * t * (1 - t);

		linearPoint.y -= sag;

		return linearPoint;
	}

	private Vector3 AdjustPositionAboveGround(Vector3 position)
	{
		RaycastHit hit;
		// The ray starts 2 units above the point and reaches 1 unit below it. Only ground in that
		// band lifts the point to groundHeight + lineHeightOffset.
		if (Physics.Raycast(new Vector3(position.x, position.y + 2f, position.z), Vector3.down, out hit, 3f))
		{
			float groundHeight = hit.point.y;
			if (position.y < groundHeight + lineHeightOffset)
			{
				position.y = groundHeight + lineHeightOffset;
			}
		}
		return position;
	}

	/// <summary>
	/// Update the tension of the anchor's chain
	/// </summary>
	private void UpdateLineTension()
	{
		if (isReturning)
		{
			// While the anchor returns, the sag shrinks toward 0 so the chain looks taut. At 60
			// fps with returnTensionSpeed 5, each frame removes about 8% of what is left.
			currentSag = Mathf.Lerp(currentSag, 0, Time.deltaTime * returnTensionSpeed);
		}
		else if (hasBeenLaunch)
		{
			// Once launched and not returning, the sag eases back toward lineSag.
			currentSag = Mathf.Lerp(currentSag, lineSag, Time.deltaTime * 2f);
		}
	}
}
