using UnityEngine;
using System.Collections.Generic;
using System;

/*
     A level consists of one big bar (called an island) that has "Challenges" floating on top of it.
     When you play a level, you start off playing the first challenge. If you complete the first challenge, then you move on to the second - and so on.
    
     The shape of the islands are made up with a list of top-down edges. When creating the 3D mesh, those edges are extruded down for a set amount to create the island shape.
 */

[Serializable]
public class Level
{
     [SerializeField]
     public string m_name;
    
     [SerializeField]
     public GameObject m_bar;
    
     [SerializeField]
     public string m_defaultBarType;
    
     [SerializeField]
     public GameObject[] m_barAttachments;
    
     [SerializeField]
     public GameObject m_backgroundPrefabOverride;
     
     [SerializeField]
     public GameObject m_propsPrefabOverride;
    
     [SerializeField]
     public GameObject m_propsBgPrefabOverride;
     
     [SerializeField]
     public bool m_locked;
     
     [SerializeField]
     public int m_splatToIndex = 0;
     
     /* Visual stuff */
     public bool m_expanded;

     [SerializeField]
     public List<LevelChallenge> m_challenges;

     public Level()
     {
         
     }
    
     public Level(string name) { Name = name; }

     public string Name 
     {
         get 
         {
             return m_name;
         }
         set 
         {
             m_name = value;
         }
     }
    
     // Split the input polygon soup into islands! Basically, whenever two polygons connect, but the defined object type changes (e.g. one polygon is goal, the other is empty)
     // then those two polygons will end up in different islands 
     private List<Island> SplitIntoIslands(LevelManager manager, PolygonSoup input)
     {
         var result = new List<Island>();
        
         var curIsland = -1;
         for(var x = 0; x < input.m_polygons.Count; x++)
         {
             // The first polygon always opens an island, because curIsland is still -1 and the x-1
             // reads after it are never evaluated. After that, a new island starts whenever
             // consecutive polygons don't share both corners or differ in object type or boost ID.
             if(
                 curIsland == -1 || 
                 input.m_polygons[x-1].topRight != input.m_polygons[x].topLeft || 
                 input.m_polygons[x-1].bottomRight != input.m_polygons[x].bottomLeft ||
                 input.m_polygons[x-1].objectType != input.m_polygons[x].objectType || 
                 input.m_polygons[x-1].boostID != input.m_polygons[x].boostID) 
             {
                 curIsland++;
                
                 var island = new Island();
                 island.m_group = input.m_polygons[x].group;
                 island.m_boost = input.m_polygons[x].boostID;
                 result.Add(island);
                
                 // When the manager has no entry for the polygon's type name, the error object
                 // type is used instead, so an island never ends up with a null type.
                 result[curIsland].m_objectType = manager.GetObjectType(input.m_polygons[x].objectType);
                 if(result[curIsland].m_objectType == null)
                 {
                     result[curIsland].m_objectType = manager.m_objectTypesPrefab.m_errorObjectType;
                 }
                
                 // Only the first polygon of an island adds its left corners. Every polygon adds
                 // its right corners, so an island built from N polygons holds N+1 top points and
                 // N+1 bottom points.
                 result[curIsland].m_topPoints.Add(input.m_polygons[x].topLeft);
                 result[curIsland].m_bottomPoints.Add(input.m_polygons[x].bottomLeft);
             }
            
             result[curIsland].m_topPoints.Add(input.m_polygons[x].topRight);
             result[curIsland].m_bottomPoints.Add(input.m_polygons[x].bottomRight);
         }
        
         // We currently don't guarantee that the bottom points will be sorted (but we do guarantee that bottom points are correleted with the top points)
         // Here we re-sort the bottom points as this is a property used for generating the GJK collider
         foreach(var island in result)
         {
             // This sorts by x only, and List.Sort is not stable. Bottom points that share an x
             // may therefore swap places relative to their matching top points.
             island.m_bottomPoints.Sort((a, b) => 
             {
                 if(a.x == b.x)
                     return 0;
                 if(a.x < b.x)
                     return -1;
                 return 1;
             });
         }
        
         return result;
     }
    
     public int GetGroupCount()
     {
         // Each EdgeCollider2D on the bar counts as one group, which matches the per-group index
         // that CreateGeometry stores on each polygon.
         var edgeColliders = m_bar.transform.GetComponents<EdgeCollider2D>();
         return edgeColliders.Length;
     }
    
     // Returns a list of bars. Each bar has a list of edges going from left to right defining the top edge of the bar
     public List<List<Edge>> GetTopEdges()
     {
         var result = new List<List<Edge>>();
        
         // Get all the EdgeCollider2Ds for the bar
         var edgeColliders = m_bar.transform.GetComponents<EdgeCollider2D>();
         for(int i = 0; i < edgeColliders.Length; i++)
         {
             var barEdges = new List<Edge>();
             // A collider with N points gives N-1 edges. A collider with zero or one point gives
             // an empty edge list for its group.
             for(int n = 0; n < edgeColliders[i].points.Length - 1; n++)
             {
                 var newEdge = new Edge();
                 newEdge.a = edgeColliders[i].points[n];
                 newEdge.b = edgeColliders[i].points[n+1];
                 newEdge.EnsureLeft();
                 barEdges.Add(newEdge);
             }
            
             // Sort the edges to left first
             barEdges.Sort((a, b) => 
             {
                 // Edges that chain end-to-start are ordered by that link, and unlinked edges fall
                 // back to their left x. This comparison is not a strict total order, so the
                 // result relies on the points already running mostly left to right.
                 if(a.a == a.b && b.a == b.b)
                 {
                     return 0;
                 }
                 if(a.b == b.a)
                 {
                     return -1;
                 }
                 else if(b.b == a.a)
                 {
                     return 1;
                 }
                 else
                 {
                     if(a.a.x < b.a.x)
                         return -1;
                     else if(a.a.x > b.a.x)
                         return 1;
                     else
                         return 0;
                 }
             });
            
             // Add the sorted edges
             result.Add(barEdges);
         }
        
         return result;
     }
    
     // Rasterize an object type onto a list of polygons.. This potentially splits polygons up: 
     // -Go through each polygon, test if the Polygon Rect overlaps onto Polygon's rect - if so, split that polygon into two, one half is our object type, the other half is the original type
     private void Rasterize(float left, float right, List<Polygon> inputPolygons, PolygonSoup resultPolySoup, string objectType, int boostID = -1)
     {
         // Getting here we have a bunch of geometry, we then want to "rasterize" over it to get our desired output polygons
         // first, we go thorugh and split polygons at the edges of the goal
         bool overrideable = (objectType != string.Empty || boostID != -1);
        
         foreach(var poly in inputPolygons)
         {
             // This handles a polygon that the span enters from inside and leaves at or past its
             // right end. The polygon is cut at left, and the right part takes the new type.
             if(left > poly.topLeft.x && left < poly.topRight.x && right >= poly.topRight.x) // Overlapping on the right side
             {
                 var oldTopRight = poly.topRight;
                 var oldBottomRight = poly.bottomRight;
                 var polyEdge = poly.TopEdge();
                 var polyBottomEdge = new Edge() { a = poly.bottomLeft, b = poly.bottomRight };
                
                 if(overrideable){
                     // The cut is computed on the top and bottom edges separately, so a slanted
                     // bottom stays lined up with the cut at the same x.
                     poly.topRight = polyEdge.LineIntersectionPoint(left);
                     poly.bottomRight = polyBottomEdge.LineIntersectionPoint(left);
                 }
                
                 resultPolySoup.m_polygons.Add(new Polygon() 
                 { 
                     group = poly.group, 
                     objectType = (objectType == string.Empty) ? poly.objectType : objectType, 
                     boostID = boostID,
                     topLeft = polyEdge.LineIntersectionPoint(left), 
                     topRight = oldTopRight, 
                     bottomLeft = polyBottomEdge.LineIntersectionPoint(left), 
                     bottomRight = oldBottomRight,
                     LeftPoly = true,
                     RightPoly = poly.RightPoly
                 });
                
                 if(overrideable)
                 {
                     poly.RightPoly = true;
                 }
             }
         }
        
         // Polygons fully inside the span are moved to the output one at a time. The scan restarts
         // after each RemoveAt because the removal shifts the indices.
         while(true)
         {
             // Second, take out all the polygons in-between, just add them to the output list
             bool notFound = false;
             for(int x = 0; x < inputPolygons.Count; x++)
             {
                 var poly = inputPolygons[x];
                 if(left <= poly.topLeft.x && right >= poly.topRight.x) // Check second if a polygon falls inbetween the two points
                 {
                     poly.objectType = (objectType == string.Empty) ? poly.objectType : objectType;
                     // This is written even when the span can't override, so a contained polygon's
                     // boost ID is reset to the -1 passed in.
                     poly.boostID = boostID;
                     resultPolySoup.m_polygons.Add(poly);
                    
                     // When the span can't override, nothing is removed and the loop runs only
                     // once. Only the first contained polygon reaches the output in that case, and
                     // it is shared with the input list rather than copied.
                     if(overrideable)
                     {
                         inputPolygons.RemoveAt(x);
                         notFound = true;
                     }
                     break;
                 }
             }
            
             if(!notFound)
                 break;
         }
        
         // Last, split polygons overlapping the left edge
         foreach(var poly in inputPolygons)
         {
             // This handles a polygon that starts inside the span and extends past right. It runs
             // after the inner pass, so polygons fully covered have already been removed.
             if(left <= poly.topLeft.x && right > poly.topLeft.x && right < poly.topRight.x)
             {
                 var oldTopLeft = poly.topLeft;
                 var oldBottomLeft = poly.bottomLeft;
                 var polyEdge = poly.TopEdge();
                 var polyBottomEdge = new Edge() { a = poly.bottomLeft, b = poly.bottomRight };
                                
                 if(overrideable)
                 {
                     poly.topLeft = polyEdge.LineIntersectionPoint(right);
                     poly.bottomLeft = polyBottomEdge.LineIntersectionPoint(right);
                 }
                
                 resultPolySoup.m_polygons.Add(
                     new Polygon() 
                     { 
                         group = poly.group, 
                         objectType = (objectType == string.Empty) ? poly.objectType : objectType, 
                         topLeft = oldTopLeft, 
                         boostID = boostID,
                         topRight = polyEdge.LineIntersectionPoint(right), 
                         bottomLeft = oldBottomLeft, 
                         bottomRight = polyBottomEdge.LineIntersectionPoint(right),
                         RightPoly = true,
                         LeftPoly = poly.LeftPoly
                     });
                
                 // If we have found the inner poly in this loop, then our other polygon will be the new outer polygon
                 if(overrideable)
                 {
                     poly.LeftPoly = true;
                 }
             }
         }
        
         // Find and split polygons that contain the entire goal, so basically if an existing polygon contains the left edge of the goal AND the right edge of the goal
         int x1 = 0;
         while(x1 < inputPolygons.Count)
         {
             Polygon poly = inputPolygons[x1];
            
             // This handles a span that lies strictly inside one polygon. The polygon is split
             // into left, middle and right pieces, and the middle piece goes to the output.
             if(left > poly.topLeft.x && left < poly.topRight.x    &&   right < poly.topRight.x && right > poly.topLeft.x)
             {
                 var polyEdge = poly.TopEdge();
                
                 var innerTopLeft = polyEdge.LineIntersectionPoint(left);
                 var innerTopRight = polyEdge.LineIntersectionPoint(right);
                 var polyBottomEdge = new Edge() { a = poly.bottomLeft, b = poly.bottomRight };
                 var innerBottomLeft = polyBottomEdge.LineIntersectionPoint(left);
                 var innerBottomRight = polyBottomEdge.LineIntersectionPoint(right);
                
                 // Split other polygon
                 var newPoly = new Polygon();
                 newPoly.objectType = poly.objectType;
                 newPoly.group = poly.group;
                 newPoly.topLeft = innerTopRight;
                 newPoly.topRight = poly.topRight;
                 newPoly.bottomLeft = innerBottomRight;
                 newPoly.bottomRight = poly.bottomRight;
                 newPoly.LeftPoly = true;
                 newPoly.RightPoly = poly.RightPoly;
                                
                 if(overrideable)
                 {
                     poly.topRight = innerTopLeft;
                     poly.bottomRight = innerBottomLeft;
                 }
                
                 // Add overlap polygon
                 resultPolySoup.m_polygons.Add(
                     new Polygon() 
                     { 
                         objectType = (objectType == string.Empty) ? poly.objectType : objectType, 
                         topLeft = innerTopLeft,
                         topRight = innerTopRight,
                         bottomLeft = innerBottomLeft, 
                         bottomRight = innerBottomRight,
                         boostID = boostID,
                         group = poly.group,
                         LeftPoly = true,
                         RightPoly = true
                     });
                
                 if(overrideable)
                 {
                     poly.RightPoly = true;
                     // The right remainder is inserted just after the shortened polygon, and the
                     // index skips both. That way neither piece is tested again against the same
                     // span.
                     inputPolygons.Insert(x1 + 1, newPoly);
                     x1 += 2;
                 }
                 else
                 {
                     x1 += 1;
                 }
             }
             else
             {
                 x1 += 1;
             }
         }
     }
    
     // This basically bumps up the position of a boost if it is just under something else
     public void AlignBoosts(int challenge)
     {
         // A boost within 0.05 of an object's edge, but not exactly on it, is snapped flush
         // against that edge. Example: a boost whose right side is at 3.02 and an object whose
         // left side is at 3.0 gives a boost right side of 3.0.
         for(var i = 0; i < m_challenges[challenge].m_boosts.Count; i++)
         {
             var j = m_challenges[challenge].m_boosts[i];
             var boostLeft = j.m_position - j.m_size / 2;
             var boostRight = j.m_position + j.m_size / 2;
            
             for(var n = 0; n < m_challenges[challenge].m_objects.Count; n++)
             {
                 var k = m_challenges[challenge].m_objects[n];
                 var objLeft = k.m_position - k.m_size / 2;
                 var objRight = k.m_position + k.m_size / 2;
                
                 if(Mathf.Abs(boostRight - objLeft) < 0.05f && boostRight - objLeft != 0)
                 {
                     j.m_position = objLeft - (j.m_size / 2);
                 }
                 if(Mathf.Abs(boostLeft - objRight) < 0.05f && boostLeft - objRight != 0)
                 {
                     j.m_position = objRight + (j.m_size / 2);
                 }
             }
         }
     }
    
     // Creates geometry for the goal + challenge polygons
     // Basically it first creates geometry just from the top edges of the level bar
     // Then it applies goal and challenge objects onto that geometry, splitting it up
     public GeometryResult CreateGeometry(LevelManager manager, int challenge, List<List<Edge>> edgesToBuildFrom = null, float offset = 0.25f, float chunkinessAmount = 0.0f, float chunkinessFrequency = 0.0f, bool angle = true)
     {
         // A null edge list means the bar's own collider edges are used. Passing a list lets a
         // caller build from other outlines.
         if(edgesToBuildFrom == null)
             edgesToBuildFrom = GetTopEdges();

         // As we can't control our platform as long as we want just yet, the chunkiness amount is multiplied by the platform offset parameter
         chunkinessAmount *= offset;
        
         // Gather some properties needed later on
         LevelChallenge currentChallenge = null;
         // A challenge of -1 builds only the plain bar with no goal or boost splits, and it never
         // indexes m_challenges.
         if(challenge != -1)
         {
             currentChallenge = m_challenges[challenge];
         }
        
         // First create geometry just from the top edges of the level. This will create a 3D "slab" that is simply flattened in the goal/challenge regions
         var soup = new PolygonSoup();
        
         // Create polygon soup for goal
         var resultGoal = new PolygonSoup();
        
         // Create polygon soup for boosts
         var resultBoosts = new PolygonSoup();
        
         var barGeometry = new GeometryResult();
         barGeometry.m_preIslandBottomPoints = new List<List<Vector2>>();
         barGeometry.m_preIslandTopPoints = new List<List<Vector2>>();
         barGeometry.m_bottomEdges = new List<List<Edge>>();
        
         for(var i = 0; i < edgesToBuildFrom.Count; i++)
         {
             barGeometry.m_preIslandBottomPoints.Add(new List<Vector2>());
             barGeometry.m_preIslandTopPoints.Add(new List<Vector2>());
             barGeometry.m_bottomEdges.Add(new List<Edge>());
            
             for(var n = 0; n < edgesToBuildFrom[i].Count; n++)
             {
                 // Create bottom points
                 Vector2 bottomLeft;
                 if(n == 0)
                 {
                     // At the start of a bar the bottom corner is pushed along the edge's
                     // right-hand perpendicular, (y, -x). For an edge running left to right this
                     // points downward.
                     var up = edgesToBuildFrom[i][n].b - edgesToBuildFrom[i][n].a;
                     var perp = up.normalized;
                     var a = perp.x;
                     perp.x = perp.y;
                     perp.y = -a;
                    
                     if(!angle) 
                     {
                         // Without angle, the corner is pushed straight down instead of along the
                         // edge normal.
                         perp = new Vector2(0.0f,-1.0f);
                     }
                    
                     bottomLeft = edgesToBuildFrom[i][n].a + perp * (offset + chunkinessAmount * Mathf.Sin(edgesToBuildFrom[i][n].a.x * chunkinessFrequency));
                    
                     barGeometry.m_preIslandBottomPoints[barGeometry.m_preIslandBottomPoints.Count - 1].Add(bottomLeft);
                     barGeometry.m_preIslandTopPoints[barGeometry.m_preIslandTopPoints.Count - 1].Add(edgesToBuildFrom[i][n].a);
                 }
                 else
                 {
                     var prevEdge = edgesToBuildFrom[i][n - 1];
                     var prevStep1 = prevEdge.MoveDown(offset + chunkinessAmount * Mathf.Sin(prevEdge.b.x * chunkinessFrequency), angle);
                     var curStep1 = edgesToBuildFrom[i][n].MoveDown(offset + chunkinessAmount * Mathf.Sin(edgesToBuildFrom[i][n].a.x * chunkinessFrequency), angle);
                     // Inner corners sit where the moved-down lines of the two neighbouring edges
                     // cross. This keeps the bottom outline at an even thickness at bends.
                     bottomLeft = prevStep1.LineIntersectionPoint(curStep1);
                 }
                
                 // Create bottom right
                 Vector2 bottomRight;
                 if(n == edgesToBuildFrom[i].Count - 1)
                 {
                     var up = edgesToBuildFrom[i][n].b - edgesToBuildFrom[i][n].a;
                     var perp = up.normalized;
                     var a = perp.x;
                     perp.x = perp.y;
                     perp.y = -a;
                    
                     if(!angle) 
                     {
                         perp = new Vector2(0.0f,-1.0f);
                     }
                    
                     bottomRight = edgesToBuildFrom[i][n].b + perp * (offset + chunkinessAmount * Mathf.Sin(edgesToBuildFrom[i][n].b.x * chunkinessFrequency));
                 }
                 else
                 {
                     var nextEdge = edgesToBuildFrom[i][n + 1];
                     var nextStep1 = nextEdge.MoveDown(offset + chunkinessAmount * Mathf.Sin(nextEdge.a.x * chunkinessFrequency), angle);
                     var curStep1 = edgesToBuildFrom[i][n].MoveDown(offset + chunkinessAmount * Mathf.Sin(edgesToBuildFrom[i][n].b.x * chunkinessFrequency), angle);
                     bottomRight = nextStep1.LineIntersectionPoint(curStep1);
                 }
                
                 barGeometry.m_preIslandBottomPoints[barGeometry.m_preIslandBottomPoints.Count - 1].Add(bottomRight);
                 barGeometry.m_preIslandTopPoints[barGeometry.m_preIslandTopPoints.Count - 1].Add(edgesToBuildFrom[i][n].b);
                
                 barGeometry.m_bottomEdges[barGeometry.m_bottomEdges.Count - 1].Add(new Edge() { a = bottomLeft, b = bottomRight });
                
                 var currentPoly = new Polygon();
                 currentPoly.group = i;
                 currentPoly.objectType = m_defaultBarType;
                 currentPoly.topLeft = edgesToBuildFrom[i][n].a;
                 currentPoly.topRight = edgesToBuildFrom[i][n].b;
                 currentPoly.bottomLeft = bottomLeft;
                 currentPoly.bottomRight = bottomRight;
                 // These flags mark the outer ends of each bar. Rasterize carries them over to the
                 // pieces it splits off.
                 currentPoly.LeftPoly = (n == 0);
                 currentPoly.RightPoly = (n == edgesToBuildFrom[i].Count - 1);
                 soup.m_polygons.Add(currentPoly);
             }
         }
        
         // With that initial top edge geometry created, lets now apply level challenge geometry on top of it! 
         if(challenge != -1)
         {
             // Rasterize goal objects
             for(var n = 0; n < currentChallenge.m_objects.Count; n++)
             {
                 var left = currentChallenge.m_objects[n].m_position - (currentChallenge.m_objects[n].m_size / 2);
                 var right = currentChallenge.m_objects[n].m_position + (currentChallenge.m_objects[n].m_size / 2);
                 // Goals are rasterized before boosts, so a boost placed over a goal cuts the goal
                 // polygons that were already split.
                 Rasterize(left, right, soup.m_polygons, resultGoal, currentChallenge.m_objects[n].objectType, -1);
             }
                
             // Add the rasterized goal polygons
             soup.m_polygons.AddRange(resultGoal.m_polygons);
                        
             // Rasterize boosts
             for(var n = 0; n < currentChallenge.m_boosts.Count; n++)
             {
                 var left = currentChallenge.m_boosts[n].m_position - (currentChallenge.m_boosts[n].m_size / 2);
                 var right = currentChallenge.m_boosts[n].m_position + (currentChallenge.m_boosts[n].m_size / 2);
                 // A boost keeps the existing type, because the type passed is empty, and it is
                 // tagged with its index n. That index is what SplitIntoIslands uses to separate
                 // boost islands.
                 Rasterize(left, right, soup.m_polygons, resultBoosts, string.Empty, n);
             }
                        
             // Add the rasterized boost polygons
             soup.m_polygons.AddRange(resultBoosts.m_polygons);
            
             // Resort object list (because now polygons generated overlapping polygons, and they are added to end of list so we need to re-sort)
             soup.m_polygons.Sort((a, b) => 
             {
                 if(a.group < b.group)
                 {
                     return -1;
                 }
                 else if(a.group > b.group)
                 {
                     return 1;
                 }
                
                 if(a.topLeft.x < b.topLeft.x)
                     return -1;
                 if(a.topLeft.x > b.topLeft.x)
                     return 1;
                 return 0;
             });
            
             resultBoosts.m_polygons.Sort((a, b) =>
             {
                 if(a.group < b.group)
                 {
                     return -1;
                 }
                 else if(a.group > b.group)
                 {
                     return 1;
                 }
                            
                 if(a.topLeft.x < b.topLeft.x)
                     return -1;
                 if(a.topLeft.x > b.topLeft.x)
                     return 1;
                 return 0;
             });
         }
        
         barGeometry.m_soup = soup;
        
         // Split into islands for collider generation
         barGeometry.m_islands = SplitIntoIslands(manager, soup);
         // Boost islands are built only from the boost pieces. The same pieces also appear in
         // soup, so they are part of the main islands too.
         barGeometry.m_boosts = SplitIntoIslands(manager, resultBoosts);
        
         return barGeometry;
     }
    
 }
