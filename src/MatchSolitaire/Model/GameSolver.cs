/*
 * Searches for a move sequence that completes a CardGame, using a priority queue of SolutionNode
 * records that each hold one move and a link to their parent. Solve dequeues a node and rebuilds
 * the game at that node by undoing everything and replaying the parent chain. It skips positions
 * already reached in as few or fewer moves, and enqueues one child per unique move, with a
 * priority from the calculator that Algorithm selects. The default calculator scores moves with
 * the weights from SetSolverParameters and follows one playing stack being built as a sorted run.
 * When the search stops, the shortest solution found is replayed on the game and a result code and
 * text are recorded.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MatchSolitaire.Model
{
    /// <summary>
    /// Holds reusable buffers, the visited table and the queue between calls, so one instance must
    /// not run two Solve calls at the same time.
    /// </summary>
    public sealed class GameSolver
    {
        /// <summary>
        /// Estimated cost of one queued node, used only for the AllocatedResources estimate: 32
        /// pointers, so 256 bytes in a 64-bit process and 128 bytes in a 32-bit one.
        /// </summary>
        private static readonly System.Int64 QueueItemSizeInBytes = 32 * IntPtr.Size;

        /// <summary>
        /// An immutable search record that stores a single move plus its parent, so a full path is
        /// never copied. The path to any node is rebuilt by walking Parent links back to Root.
        /// </summary>
        private sealed class SolutionNode
        {
            /// <summary>
            /// Shared sentinel for the starting position. RestoreState stops its parent walk when
            /// it reaches this exact instance, so Root's null Move is never replayed.
            /// </summary>
            public static readonly SolutionNode Root = new SolutionNode();

            private SolutionNode()
            {
                Parent = null;
                Move = null;
                Priority = 0;
                FoundationStackBottomCardId = NoCardId;
                FoundationStackSortDirection = NoSortDirection;
                MatchPly = 0;
            }

            /// <summary>
            /// Every non-root node must have a parent and a move, because RestoreState replays each
            /// Move on the chain.
            /// </summary>
            public SolutionNode(SolutionNode parentState, CardMove move, float priority, byte foundationStackCardId, int foundationStackSortDirection, int matchPly)
            {
                if (parentState == null)
                {
                    throw new ArgumentNullException("parentState");
                }
                if (move == null)
                {
                    throw new ArgumentNullException("move");
                }
                Parent = parentState;
                Move = move;
                Priority = priority;
                // The foundation fields are read only by CalculateNextState_Default; the other two
                // calculators pass 0 and NoSortDirection.
                FoundationStackBottomCardId = foundationStackCardId;
                FoundationStackSortDirection = foundationStackSortDirection;
                MatchPly = matchPly;
            }

            public readonly SolutionNode Parent;
            public readonly CardMove Move;
            public readonly float Priority;
            public readonly byte FoundationStackBottomCardId;
            public readonly int FoundationStackSortDirection;
            /// <summary>
            /// Number of non-match moves since the last Match on this path; it is reset to 0 by a
            /// Match, and Solve stops expanding a node once it reaches MaxMatchPly.
            /// </summary>
            public readonly int MatchPly;
        }

        /// <summary>
        /// Builds the child node for one move; the game passed in is still in the parent's position
        /// when this is called.
        /// </summary>
        private delegate SolutionNode CalculateNextStateDelegate(SolutionNode currentState, CardGame game, CardMove move);

        /// <summary>
        /// Separator byte in state identifiers, and the "no foundation stack" marker.
        /// </summary>
        private const byte NoCardId = 0xFF;
        private const int NoSortDirection = 0;

        private SimplePriorityQueue<SolutionNode> _queue;
        /// <summary>
        /// Maps a state identifier to the smallest move count at which that position has been
        /// reached so far.
        /// </summary>
        private Dictionary<byte[], int> _visited;
        private StringBuilder _bestHint = new StringBuilder();
        private StringBuilder _solutionStringBuilder = new StringBuilder();
        /// <summary>
        /// Reverses the leaf-to-root parent walk so that moves replay root-first.
        /// </summary>
        private readonly Stack<CardMove> _pathBuilder = new Stack<CardMove>();
        private readonly List<byte> _stateBuilder = new List<byte>();
        private readonly List<byte> _freeCellBuilder = new List<byte>(10);
        private readonly List<CardStack> _stackSorter = new List<CardStack>(10);
        private readonly System.Int64 _checkpointTicks;
        private readonly System.Int64 _statusUpdateTicks;

        /// <summary>
        /// The default of 1 ends the search at the first solution found.
        /// </summary>
        public System.Int32 MaxSolutionCount = 1;
        public System.TimeSpan Timeout = System.TimeSpan.MaxValue;
        /// <summary>
        /// MaxPly and MaxMatchPly start at 0 and are set by SetSolverParameters or directly. While
        /// MaxPly is 0, the root is never expanded because 0 &lt; 0 fails.
        /// </summary>
        public System.Int32 MaxPly;
        public System.Int32 MaxMatchPly;
        private System.Int32 MaxPriority;
        private System.Single MatchPriorityBoost;
        public System.Int32 MaxMatchPriorityBoost;
        private System.Single StackCardPriorityBoost;
        private System.Single EmptyStackPriorityBoost;
        private System.Single EmptyFreeCellPriorityBoost;
        private System.Single IncreaseOrderPriorityBoost;
        private System.Single InOrderStackPriorityBoost;
        private System.Single IncreaseOrderedStackPriorityBoost;
        private System.Single IncreaseSortedStackPriorityBoost;
        private System.Single SortedStackPriorityBoost;
        private System.Single TallStackPriorityBoost;
        public GameSolverAlgorithm Algorithm;
        private System.Single FoundationStackPriorityBoost;

        public System.String Name = "GameSolver";
        /// <summary>
        /// 3 × 1024³ = 3,221,225,472 bytes; Solve stops with ExceededResourceLimit once its
        /// estimate exceeds this.
        /// </summary>
        public System.Int64 ResourceLimit = 3u * 1024L * 1024L * 1024L;
        public System.Int64 AllocatedResources = 0;
        public System.Int32 ErrorCount = 0;
        public System.String LastStatusUpdate;
        public System.String LastResult;
        public GameSolverResultCode LastResultCode;

        public GameSolver()
        {
            // DateTime ticks are 100 ns, so 10,000,000 ticks is one second between checkpoints,
            // and the status interval is ten seconds.
            _checkpointTicks = 10u * 1000L * 1000L;
            _statusUpdateTicks = _checkpointTicks * 10L;
            ResourceLimit = 3u * 1024L * 1024L * 1024L;
        }

        /// <summary>
        /// Sets search limits and heuristic weights from the game shape. The checks run in a fixed
        /// order, and later checks overwrite earlier values: for example, a Closed game always ends
        /// with StackCardPriorityBoost 0.25, whichever MatchSize branch ran. Algorithm, Timeout and
        /// ResourceLimit are not changed here.
        /// </summary>
        public void SetSolverParameters(CardGameParameters parameters)
        {
            MaxPly = 500;
            MaxMatchPly = 100;
            MaxPriority = 10000;


            MatchPriorityBoost = 10;
            MaxMatchPriorityBoost = 200;
            StackCardPriorityBoost = 0;
            IncreaseOrderPriorityBoost = 0.25f;
            EmptyStackPriorityBoost = 0;
            EmptyFreeCellPriorityBoost = 0;
            InOrderStackPriorityBoost = 0;
            IncreaseOrderedStackPriorityBoost = 0.25f;
            IncreaseSortedStackPriorityBoost = 1f;
            SortedStackPriorityBoost = 0.25f;
            TallStackPriorityBoost = 0;
            FoundationStackPriorityBoost = 10;

            // Only MatchSize 4 has per-suit-count weights; every other match size keeps the
            // defaults above.
            if (parameters.MatchSize == 4)
            {
                if (parameters.SuitCount == 1)
                {
                    MatchPriorityBoost = 10;
                    MaxMatchPriorityBoost = 200;
                    StackCardPriorityBoost = 0.25f;
                    IncreaseOrderPriorityBoost = 1f;
                    EmptyStackPriorityBoost = 0.25f;
                    EmptyFreeCellPriorityBoost = 0;
                    InOrderStackPriorityBoost = 0.25f;
                    IncreaseOrderedStackPriorityBoost = 0.25f;
                    IncreaseSortedStackPriorityBoost = 1f;
                    SortedStackPriorityBoost = 0.25f;
                    TallStackPriorityBoost = 0;
                    FoundationStackPriorityBoost = 10;
                }
                else if (parameters.SuitCount == 2)
                {
                    MatchPriorityBoost = 10;
                    MaxMatchPriorityBoost = 200;
                    StackCardPriorityBoost = 0;
                    IncreaseOrderPriorityBoost = 0;
                    EmptyStackPriorityBoost = 0.25f;
                    EmptyFreeCellPriorityBoost = 0;
                    InOrderStackPriorityBoost = 0.25f;
                    IncreaseOrderedStackPriorityBoost = 0.25f;
                    IncreaseSortedStackPriorityBoost = 0;
                    SortedStackPriorityBoost = 0.25f;
                    TallStackPriorityBoost = 0;
                    FoundationStackPriorityBoost = 10;
                }
                else
                {
                    MatchPriorityBoost = 10;
                    MaxMatchPriorityBoost = 200;
                    StackCardPriorityBoost = 0;
                    IncreaseOrderPriorityBoost = 0;
                    EmptyStackPriorityBoost = 0;
                    EmptyFreeCellPriorityBoost = 0;
                    InOrderStackPriorityBoost = 0;
                    IncreaseOrderedStackPriorityBoost = 0.25f;
                    IncreaseSortedStackPriorityBoost = 1;
                    SortedStackPriorityBoost = 0.25f;
                    TallStackPriorityBoost = 0;
                    FoundationStackPriorityBoost = 10;
                }
            }

            // More than 13 decks doubles the cap on the match bonus from 200 to 400.
            if (parameters.DeckCount > 13)
            {
                MaxMatchPriorityBoost = 400;
            }

            if (parameters.GameType == GameType.Closed)
            {
                StackCardPriorityBoost = 0.25f;
            }
        }

        public System.String GetDescription()
        {
            // Invariant culture keeps the numbers and the Timeout text, formatted as
            // days:hh:mm:ss, the same on every machine.
            return System.FormattableString.Invariant($"Parameters: {nameof(Algorithm)}: {Algorithm} {nameof(MaxPly)}: {MaxPly} {nameof(MaxMatchPly)}: {MaxMatchPly} {nameof(MaxPriority)}: {MaxPriority:n0} {nameof(MatchPriorityBoost)}: {MatchPriorityBoost} {nameof(MaxMatchPriorityBoost)}: {MaxMatchPriorityBoost} {nameof(StackCardPriorityBoost)}: {StackCardPriorityBoost} {nameof(IncreaseOrderPriorityBoost)}: {IncreaseOrderPriorityBoost} {nameof(EmptyStackPriorityBoost)}: {EmptyStackPriorityBoost} {nameof(EmptyFreeCellPriorityBoost)}: {EmptyFreeCellPriorityBoost} {nameof(InOrderStackPriorityBoost)}: {InOrderStackPriorityBoost} {nameof(IncreaseOrderedStackPriorityBoost)}: {IncreaseOrderedStackPriorityBoost} {nameof(IncreaseSortedStackPriorityBoost)}: {IncreaseSortedStackPriorityBoost} {nameof(SortedStackPriorityBoost)}: {SortedStackPriorityBoost} {nameof(TallStackPriorityBoost)}: {TallStackPriorityBoost} {nameof(FoundationStackPriorityBoost)}: {FoundationStackPriorityBoost} {nameof(ResourceLimit)}: {ResourceLimit:n0} {nameof(Timeout)}: {Timeout.ToString("d\\:hh\\:mm\\:ss")}");
        }

        /// <summary>
        /// Drops the visited table and the queue entirely, so their memory can be reclaimed; Solve
        /// recreates them on its next call.
        /// </summary>
        public void Clear()
        {
            LastStatusUpdate = null;
            LastResult = null;
            _visited = null;
            _queue = null;
        }

        /// <summary>
        /// Returns true only when the game ends in a complete position. On success the game is left
        /// at the end of the best solution. Otherwise it is left in the last position the search
        /// restored, and LastResult and LastResultCode explain why.
        /// </summary>
        public System.Boolean Solve(CardGame game)
        {
            LastStatusUpdate = null;
            LastResult = null;

            CalculateNextStateDelegate calculator;
            if (Algorithm == GameSolverAlgorithm.BreadthFirst)
            {
                calculator = CalculateNextState_BreadthFirst;
            }
            else if (Algorithm == GameSolverAlgorithm.MatchFirst)
            {
                calculator = CalculateNextState_MatchFirst;
            }
            else
            {
                calculator = CalculateNextState_Default;
            }

            System.Int32 solutionCount = 0;
            CardMove[] bestSolution = null;
            
            _bestHint.Clear();
            _solutionStringBuilder.Clear();
            
            System.String solutionAsText = null;
            
            // The visited table and the queue are created once and reused across calls. The
            // comparer makes byte-array keys compare by their contents rather than by reference.
            Dictionary<byte[], System.Int32> visited = _visited ?? (_visited = new Dictionary<byte[], System.Int32>(new ByteArrayEqualityComparer()));
            visited.Clear();
            SimplePriorityQueue<SolutionNode> queue = _queue ?? (_queue = new SimplePriorityQueue<SolutionNode>());
            queue.Clear();

            AllocatedResources = 0;
            System.Int64 visitedStateMemory = 0;
            // The search starts from Root with priority 0; RestoreState maps Root to the game with
            // all moves undone.
            queue.Enqueue(SolutionNode.Root, 0);

            System.Int32 i = 0;
            System.Int32 maxCurrentPly;
            // bestPly starts at MaxPly and drops to a solution's length when one is found.
            // Expansion requires MoveCount < bestPly, so this bound caps the search depth.
            System.Int32 bestPly = MaxPly;
            System.Int32 bestScore = 0;
            System.Int32 bestMatches = 0;
            System.Int32 bestMatchPly = 0;

            System.DateTime startUtcTime = System.DateTime.UtcNow;
            // checkpointTicks gates the clock work, so status text and the timeout are checked at
            // most about once a second rather than on every iteration.
            System.Int64 checkpointTicks = startUtcTime.Ticks + _checkpointTicks;
            System.DateTime statusUpdateTime = startUtcTime.AddTicks(_statusUpdateTicks);

            GameSolverResultCode result = GameSolverResultCode.None;
            System.Single score = 0;

            while (queue.Count > 0)
            {
                ++i;
                SolutionNode node = queue.Dequeue();
                // Puts the game into this node's position; the node's float priority becomes the
                // score used for reporting.
                score = RestoreState(game, node);

                System.Byte[] stateId = GetStateIdentifier(game);
                
                
                // A position reached again with the same or a higher move count adds nothing and
                // is skipped. A shorter route to it overwrites the stored count and is expanded
                // again.
                if (visited.TryGetValue(stateId, out System.Int32 alreadyVisitedMoveCount))
                {
                    if (game.MoveCount >= alreadyVisitedMoveCount)
                    {
                        continue;
                    }
                }
                else
                {
                    // Only new keys add to the memory estimate, and only their byte lengths count;
                    // dictionary overhead is not included.
                    visitedStateMemory += stateId.Length;
                }
                
                visited[stateId] = game.MoveCount;
                // The int cast truncates, so a score of 12.75 records a best of 12.
                if (score > bestScore) bestScore = (System.Int32)score;
                if (game.MatchesCompleteCount > bestMatches) bestMatches = game.MatchesCompleteCount;
                if (node.MatchPly > bestMatchPly) bestMatchPly = node.MatchPly;
                
                if (game.IsComplete)
                {
                    ++solutionCount;
                    
                    TimeSpan elapsed = System.DateTime.UtcNow - startUtcTime;
                   
                    // Keeps the shortest solution; a later one with equal or more moves does not
                    // replace the stored moves, text or hint.
                    if (bestSolution == null || game.MoveCount < bestSolution.Length)
                    {
                        bestSolution = game.GetMoves();
                        solutionAsText = SolutionEncoding.Default.ToString(_solutionStringBuilder, game);
                        BuildHint(game, _bestHint);
                    }

                    // Later nodes are expanded only while shorter than this solution, so the
                    // search narrows to shorter paths.
                    bestPly = game.MoveCount;

                    LastResult = System.FormattableString.Invariant($"Solution: {game} Steps: {game.MoveCount} Elapsed: {elapsed:d\\:hh\\:mm\\:ss} Visited: {visited.Count:n0} Queue: {queue.Count:n0} Iterations: {i:n0} Score: {score:n0}/{bestScore} Allocated: {AllocatedResources / (1024 * 1024):n0}MB Hint: {_bestHint} Solution: {solutionAsText}");

                    if (solutionCount >= MaxSolutionCount)
                    {
                        break;
                    }

                    // A complete position has nothing to expand.
                    continue;
                }

                // Estimate = key bytes seen + queued nodes × item size. For example, one million
                // queued nodes on 64-bit add 256,000,000 bytes on their own.
                AllocatedResources = visitedStateMemory + (queue.Count * QueueItemSizeInBytes);
                if (AllocatedResources > ResourceLimit)
                {
                    result = GameSolverResultCode.ExceededResourceLimit;
                    ErrorCount++;
                    break;
                }

                // Because the timeout is tested only here, it can be exceeded by up to about one
                // checkpoint interval.
                if (System.DateTime.UtcNow.Ticks >= checkpointTicks)
                {
                    maxCurrentPly = game.MoveCount;

                    System.DateTime currentUtcTime = System.DateTime.UtcNow;
                    if (currentUtcTime >= statusUpdateTime)
                    {
                        LastStatusUpdate = System.FormattableString.Invariant($"{Name}: {game} Matches: {game.MatchesCompleteCount}/{bestMatches} Ply: {maxCurrentPly}/{bestPly} MatchPly: {node.MatchPly}/{bestMatchPly} Priority: {score:n0}/{bestScore} Elapsed: {(System.DateTime.UtcNow - startUtcTime).ToString("d\\:hh\\:mm\\:ss")} Visited: {visited.Count:n0} Queue: {queue.Count:n0} Iterations: {i:n0} Allocated: {AllocatedResources / (1024 * 1024):n0}MB Solutions: {solutionCount} Best: {(bestSolution != null ? bestSolution.Length : 0)}");
                        statusUpdateTime = currentUtcTime.AddTicks(_statusUpdateTicks);
                    }

                    // The next checkpoint is scheduled from now rather than from the previous
                    // checkpoint, so slow iterations do not cause several checkpoints in a row.
                    checkpointTicks = currentUtcTime.Ticks + _checkpointTicks;

                    if (System.DateTime.UtcNow - startUtcTime > Timeout)
                    {
                        result = GameSolverResultCode.Timeout;
                        ErrorCount++;
                        break;
                    }
                }

                // A node is expanded only while it is shorter than the current bound and has not
                // gone MaxMatchPly moves without a match.
                if (game.MoveCount < bestPly && node.MatchPly < MaxMatchPly)
                {
                    foreach (CardMove move in game.EnumerateUniqueMoves())
                    {
                        SolutionNode next = calculator(node, game, move);
                        // The queue key is the truncated node priority. Fractional boosts still
                        // add up in the node's float Priority along a path, but priorities of
                        // 10.25 and 10.75 both enqueue as 10.
                        queue.Enqueue(next, (System.Int32)next.Priority);
                    }
                }
            }
            
            // now we apply the solution
            if (bestSolution != null)
            {
                // Resets to the start and replays the best solution with the checked Move. Any
                // move the game rejects throws InvalidOperationException rather than leaving a
                // partial solution applied.
                while (game.MoveCount > 0)
                {
                    game.Undo();
                }

                foreach (CardMove move in bestSolution)
                {
                    if (!game.Move(move))
                    {
                        throw new InvalidOperationException("Invalid solution");
                    }
                }
            }

            if (game.IsComplete)
            {
                result = GameSolverResultCode.Success;
                LastResult = System.FormattableString.Invariant($"Solution: {game} Steps: {game.MoveCount} Elapsed: {(System.DateTime.UtcNow - startUtcTime).ToString("d\\:hh\\:mm\\:ss")} Visited: {visited.Count:n0} Queue: {queue.Count:n0} Iterations: {i:n0} Score: {score:n0}/{bestScore} Allocated: {AllocatedResources / (1024 * 1024):n0}MB");
            }
            else
            {
                if (result == GameSolverResultCode.None)
                {
                    // The result falls back to OutOfMoves while bestPly still equals MaxPly and to
                    // Unsolvable otherwise; a resource or timeout stop set earlier is kept.
                    if (bestPly == MaxPly)
                    {
                        result = GameSolverResultCode.OutOfMoves;
                    }
                    else
                    {
                        result = GameSolverResultCode.Unsolvable;
                    }
                }

                System.String errorType;
                switch(result){
                    case GameSolverResultCode.Unsolvable: errorType = "Unsolvable"; break;
                    case GameSolverResultCode.OutOfMoves: errorType = "OutOfMoves"; break;
                    case GameSolverResultCode.ExceededResourceLimit: errorType = "OutOfResources"; break;
                    case GameSolverResultCode.Timeout: errorType = "TimeOut"; break;
                    default: errorType = "Error"; break;
                }

                LastResult = System.FormattableString.Invariant($"{errorType}: {game.ToString()} MaxMatches: {bestMatches} MaxPly: {bestPly} Elapsed: {(System.DateTime.UtcNow - startUtcTime).ToString("d\\:hh\\:mm\\:ss")} Visited: {visited.Count:n0} Queue: {queue.Count:n0} Iterations: {i:n0} Score: {score:n0}/{bestScore} Allocated: {AllocatedResources / (1024 * 1024):n0}MB");
            }

            // The contents are cleared but the collections are kept for the next Solve; Clear()
            // releases them fully.
            visited.Clear();
            queue.Clear();

            AllocatedResources = 0;
            LastStatusUpdate = null;
            LastResultCode = result;

            return result == GameSolverResultCode.Success;
        }

        /// <summary>
        /// Undoes every move on the game, then pushes the moves from this node back to Root and
        /// pops them root-first. For a chain Root→A→B→C, the pushes are C, B, A and the replay
        /// order is A, B, C. Each move was produced by EnumerateUniqueMoves from the same prior
        /// position, and the moves are replayed unvalidated. The cost grows with the depth of the
        /// node on every dequeue.
        /// </summary>
        private System.Single RestoreState(CardGame game, SolutionNode state)
        {
            System.Single score = state.Priority;

            while (game.CanUndo)
            {
                game.Undo();
            }

            _pathBuilder.Clear();
            for (SolutionNode i = state; i != SolutionNode.Root; i = i.Parent)
            {
                _pathBuilder.Push(i.Move);
            }

            while (_pathBuilder.Count > 0)
            {
                CardMove move = _pathBuilder.Pop();
                game.UnvalidatedMove(move);
            }

            return score;
        }

        /// <summary>
        /// Deal moves compare only type and destination; Move moves also compare the first source,
        /// and Match moves compare every source. For Match, other must have at least as many
        /// sources as move. Any other move type throws NotSupportedException.
        /// </summary>
        private System.Boolean EqualsMove(CardMove move, CardMove other)
        {
            if (move.MoveType != other.MoveType ||
                move.Destination != other.Destination)
            {
                return false;
            }

            if (move.MoveType == CardMoveType.Deal)
            {
                return true;
            }

            if(move.MoveType == CardMoveType.Move)
            {
                return move.Sources[0] == other.Sources[0];
            }

            if (move.MoveType == CardMoveType.Match)
            {
                for (System.Int32 i = 0; i < move.Sources.Count; ++i)
                {
                    if (move.Sources[i] != other.Sources[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            throw new NotSupportedException("Unsupported move");
        }

        /// <summary>
        /// Builds a key that treats positions as equal when they differ only by which free cell or
        /// which playing column holds what. The key is the sorted ids of the occupied free cells,
        /// then a separator, then each non-empty playing stack bottom to top with a separator after
        /// it, ordered by top card id. Last comes the stock count as one byte when the stock is not
        /// empty. For example, free cells holding ids 7 and 3 both start the key with 3, 7, 0xFF.
        /// </summary>
        private System.Byte[] GetStateIdentifier(CardGame game)
        {
            _stateBuilder.Clear();

            _freeCellBuilder.Clear();
            foreach (CardStack stack in game.Board.FreeCells)
            {
                // Only free cells holding exactly one card contribute an id.
                if (stack.Count == 1)
                {
                    _freeCellBuilder.Add(stack.TopCard.Id);
                }
            }
            if (_freeCellBuilder.Count > 0)
            {
                _freeCellBuilder.Sort();
                _stateBuilder.AddRange(_freeCellBuilder);
            }
            // The separator is written even when no free cell is occupied, so the free-cell part
            // always ends at the first 0xFF.
            _stateBuilder.Add(NoCardId);

            _stackSorter.Clear();
            foreach (CardStack stack in game.Board.PlayingStacks)
            {
                // Empty stacks are left out, so they add nothing to the key and CompareStacks
                // never sees a stack without a top card.
                if (stack.Count > 0)
                {
                    _stackSorter.Add(stack);
                }
            }
            _stackSorter.Sort(CompareStacks);

            foreach (CardStack stack in _stackSorter)
            {
                foreach (Card card in stack.Cards)
                {
                    _stateBuilder.Add(card.Id);
                }

                _stateBuilder.Add(NoCardId);
            }

            if (game.Board.StockStack.Count > 0)
            {
                _stateBuilder.Add((Byte)game.Board.StockStack.Count);
            }

            return _stateBuilder.ToArray();
        }

        /// <summary>
        /// Orders stacks by top card id only; stacks are never compared by their lower cards.
        /// </summary>
        private static System.Int32 CompareStacks(CardStack stack1, CardStack stack2)
        {
            return stack1.TopCard.Id.CompareTo(stack2.TopCard.Id);
        }

        /// <summary>
        /// Copies the parent's priority unchanged (0 from Root), so every node has the same queue
        /// key and the visiting order is left to the queue. Only the match ply is tracked.
        /// </summary>
        private SolutionNode CalculateNextState_BreadthFirst(
            SolutionNode currentState,
            CardGame game,
            CardMove move)
        {
            System.Single priority = currentState.Priority;

            System.Int32 matchPly;
            if (move.MoveType == CardMoveType.Match)
            {
                matchPly = 0;
            }
            else
            {
                matchPly = currentState.MatchPly + 1;
            }

            return new SolutionNode(currentState, move, priority, 0, NoSortDirection, matchPly);
        }
        
        /// <summary>
        /// Adds 1 to the priority for each Match on the path, so a node's priority equals its
        /// number of matches. Non-match moves keep the parent's value and raise the match ply.
        /// </summary>
        private SolutionNode CalculateNextState_MatchFirst(
            SolutionNode currentState,
            CardGame game,
            CardMove move)
        {
          System.Single priority;

          System.Int32 matchPly;
          if (move.MoveType == CardMoveType.Match)
          {
              matchPly = 0;
              priority = currentState.Priority + 1;
          }
          else
          {
              matchPly = currentState.MatchPly + 1;
              priority = currentState.Priority;
          }

          return new SolutionNode(currentState, move, priority, 0, NoSortDirection, matchPly);
        }

        /// <summary>
        /// Scores a move on top of the parent's priority decayed by 1, clamped at 0 and capped at
        /// MaxPriority. It also carries and updates the tracked foundation stack, which is a
        /// playing stack whose bottom card id and direction mark a sorted run being built.
        /// </summary>
        private SolutionNode CalculateNextState_Default(
            SolutionNode currentState,
            CardGame game,
            CardMove move)
        {
            System.Single priority = currentState.Priority;
            System.Byte foundationStackCardId = currentState.FoundationStackBottomCardId;
            System.Int32 foundationStackSortDirection = currentState.FoundationStackSortDirection;

            // Decay stops at zero: a parent priority of 5 becomes 4, and 0.75 becomes 0.
            if (priority > 1)
            {
                priority -= 1;
            }
            else
            {
                priority = 0;
            }

            System.Int32 matchPly;
            if (move.MoveType == CardMoveType.Match)
            {
                matchPly = 0;
            }
            else
            {
                matchPly = currentState.MatchPly + 1;
            }

            switch (move.MoveType)
            {
                case CardMoveType.Deal:
                {
                    priority += 0.25f;
                    break;
                }
                case CardMoveType.Match:
                {
                    // game.MoveCount is the parent's depth here, because the game has not applied
                    // this move yet. With a boost of 10 and a cap of 200, a match at depth 12 adds
                    // 120, and one at depth 30 adds 200.
                    priority += Math.Min(game.MoveCount * MatchPriorityBoost, MaxMatchPriorityBoost);
                    foreach (CardStack stack in move.Sources)
                    {
                        // Each source stack holding a single card gets the empty free cell or
                        // empty playing stack bonus for its type.
                        if (stack.Count == 1)
                        {
                            if (stack.StackType == CardStackType.Freecell)
                            {
                                priority += EmptyFreeCellPriorityBoost;
                            }
                            else if (stack.StackType == CardStackType.Playing)
                            {
                                priority += EmptyStackPriorityBoost;
                            }
                        }
                    }

                    // When the first source's top card is the tracked foundation card, tracking is
                    // reset so a new stack can be chosen.
                    if (FoundationStackPriorityBoost > 0 &&
                        move.Sources[0].TopCard.Id == foundationStackCardId)
                    {
                        foundationStackCardId = NoCardId;
                        foundationStackSortDirection = NoSortDirection;
                    }

                    break;
                }
                case CardMoveType.Move:
                {
                    // Only the source's top card is looked at below, so this scoring treats every
                    // Move as moving a single card.
                    CardStack source = move.Sources[0];
                    Int32 orderedLength;
                    Int32 sortedLength;
                    Int32 sortDirection;

                    if (move.Destination.Count > 0)
                    {
                        if (move.Destination.StackType == CardStackType.Playing)
                        {
                            priority += StackCardPriorityBoost;
                        }
                    }
                    else if (FoundationStackPriorityBoost > 0 &&
                             move.Destination.StackType == CardStackType.Playing &&
                             foundationStackCardId != NoCardId &&
                             source.TopCard.Id == foundationStackCardId)
                    {
                        priority += FoundationStackPriorityBoost;
                    }

                    // The move uncovers a card the top card could not build on, which earns
                    // IncreaseOrderPriorityBoost.
                    if (source.Count > 1 &&
                        !MoveRule.CanBuild(source.TopCard, source.GetTopCard(1)))
                    {
                        priority += IncreaseOrderPriorityBoost;
                    }

                    if (source.Count == 1)
                    {
                        if (source.StackType == CardStackType.Freecell)
                        {
                            priority += EmptyFreeCellPriorityBoost;
                        }
                        else if (source.StackType == CardStackType.Playing)
                        {
                            priority += EmptyStackPriorityBoost;
                        }
                    }

                    // The source's run lengths and direction are used for the ordered bonus and
                    // for the foundation checks further down.
                    GetOrderedSequenceLength(
                        source,
                        game.DeckCount,
                        out orderedLength,
                        out sortedLength,
                        out sortDirection);

                    
                    if (move.Destination.StackType == CardStackType.Playing)
                    {
                        if (TallStackPriorityBoost > 0)
                        {
                            // Scales with the source height; for example, a weight of 0.25 and a
                            // 6-card source add 1.5.
                            priority += TallStackPriorityBoost * source.Count;
                        }

                        Int32 destinationOrderedLength;
                        Int32 destinationSortedLength;
                        Int32 destinationSortDirection;

                        // Passing the moving card as previousCard measures the destination as if
                        // that card were already on top of it.
                        GetOrderedSequenceLength(
                            move.Destination,
                            game.DeckCount,
                            out destinationOrderedLength,
                            out destinationSortedLength,
                            out destinationSortDirection,
                            source.TopCard);

                        // The bonus applies when the card leaves a playing-stack run longer than
                        // one and joins a longer run.
                        if (IncreaseOrderedStackPriorityBoost > 0 &&
                            source.StackType == CardStackType.Playing &&
                            (orderedLength > 1 && destinationOrderedLength > orderedLength))
                        {
                            priority += IncreaseOrderedStackPriorityBoost;
                        }

                        // The whole destination plus the new card forms one buildable run.
                        if (move.Destination.Count > 1 &&
                            destinationOrderedLength == move.Destination.Count + 1)
                        {
                            priority += InOrderStackPriorityBoost;
                        }

                        if (destinationSortedLength > 1)
                        {
                            priority += IncreaseSortedStackPriorityBoost;
                        }

                        // The destination plus the new card forms one fully sorted run from the
                        // bottom card up. This can start foundation tracking, or reward adding to
                        // the tracked stack when its bottom card and direction match.
                        if (destinationSortedLength > 1 &&
                            destinationSortedLength == move.Destination.Count + 1)
                        {
                            priority += SortedStackPriorityBoost;

                            if (FoundationStackPriorityBoost > 0)
                            {
                                if (foundationStackSortDirection == NoSortDirection)
                                {
                                    foundationStackCardId = move.Destination.BottomCard.Id;
                                    foundationStackSortDirection = destinationSortDirection;

                                    priority += FoundationStackPriorityBoost;
                                }
                                else if (move.Destination.BottomCard.Id == foundationStackCardId &&
                                         destinationSortDirection == foundationStackSortDirection &&
                                         !IsFoundationSortedStack(source, sortDirection, sortedLength, foundationStackCardId, foundationStackSortDirection))
                                {
                                    priority += FoundationStackPriorityBoost;
                                }
                            }
                        }
                    }

                    // Moving a card off the complete tracked foundation stack wipes out all the
                    // priority earned, including the decayed parent value.
                    if (FoundationStackPriorityBoost > 0 &&
                        IsFoundationSortedStack(source, sortDirection, sortedLength, foundationStackCardId, foundationStackSortDirection))
                    {
                        priority = 0;
                    }

                    break;
                }
            }

            if (priority > MaxPriority)
            {
                priority = MaxPriority;
            }

            return new SolutionNode(currentState, move, priority, foundationStackCardId, foundationStackSortDirection, matchPly);
        }

        /// <summary>
        /// True when a playing stack starts at the tracked bottom card and is one sorted run from
        /// bottom to top in the tracked direction.
        /// </summary>
        private static System.Boolean IsFoundationSortedStack(
            CardStack stack,
            Int32 sortDirection,
            Int32 sortedLength,
            Byte foundationStackCardId,
            Int32 foundationStackSortDirection)
        {
            return stack.StackType == CardStackType.Playing &&
                   stack.BottomCard.Id == foundationStackCardId &&
                   stack.Count == sortedLength &&
                   sortDirection == foundationStackSortDirection;
        }

        /// <summary>
        /// Walks the stack from top to bottom and stops at the first card that CanBuild rejects.
        /// orderedLength counts the buildable run and sortedLength counts its sorted part. When
        /// previousCard is given, it acts as an extra card on top and is counted in both lengths.
        /// sortDirection is 1 or -1 from the first pair, or 2 once the run stops being sorted.
        /// </summary>
        private static void GetOrderedSequenceLength(CardStack stack, Int32 deckCount, out Int32 orderedLength, out Int32 sortedLength, out Int32 sortDirection, Card previousCard = null)
        {
            if (previousCard == null)
            {
                orderedLength = 0;
                sortedLength = 0;
            }
            else
            {
                orderedLength = 1;
                sortedLength = 1;
            }

            sortDirection = NoSortDirection;
            if (stack.Count > 0)
            {
                foreach(Card card in stack.EnumerateCardsTopDown())
                {
                    if (previousCard != null)
                    {
                        if (!MoveRule.CanBuild(card, previousCard))
                        {
                            break;
                        }

                        // The first buildable pair fixes the direction: Follows gives 1, Precedes
                        // gives -1, and neither gives 2. A 2 freezes sortedLength while
                        // orderedLength can keep growing.
                        if (sortDirection == NoSortDirection)
                        {
                            if (card.Follows(previousCard))
                            {
                                sortDirection = 1;
                                ++sortedLength;
                            }
                            else if (card.Precedes(previousCard))
                            {
                                sortDirection = -1;
                                ++sortedLength;
                            }
                            else
                            {
                                sortDirection = 2;
                            }
                        }
                        else if (sortDirection == 1)
                        {
                            // A sorted run never counts more than deckCount cards; reaching that
                            // length, or a pair that breaks the direction, switches the state to
                            // 2.
                            if (card.Follows(previousCard) && sortedLength < deckCount)
                            {
                                ++sortedLength;
                            }
                            else
                            {
                                sortDirection = 2;
                            }
                        }
                        else if (sortDirection == -1)
                        {
                            if (card.Precedes(previousCard) && sortedLength < deckCount)
                            {
                                ++sortedLength;
                            }
                            else
                            {
                                sortDirection = 2;
                            }
                        }
                    }
                    else
                    {
                        // With no previousCard, the top card starts both runs at length 1. For
                        // example, a three-card stack where each lower card Follows the one above
                        // ends with ordered 3, sorted 3 and direction 1.
                        sortedLength = 1;
                    }

                    ++orderedLength;
                    previousCard = card;
                }
            }
        }

        /// <summary>
        /// True only when every playing stack holds exactly DeckCount cards and each is one sorted
        /// run of that length. If there are no playing stacks, it returns true.
        /// </summary>
        private System.Boolean IsCompletelySorted(CardGame game)
        {
            System.Boolean isSorted = true;

            foreach (CardStack stack in game.Board.PlayingStacks)
            {
                if (stack.Count != game.DeckCount)
                {
                    isSorted = false;
                    break;
                }
            }

            if (isSorted)
            {
                foreach (CardStack stack in game.Board.PlayingStacks)
                {
                    GetOrderedSequenceLength(stack, game.DeckCount, out System.Int32 orderedCount, out System.Int32 sortedCount, out System.Int32 sortDirection);

                    if (sortedCount != game.DeckCount)
                    {
                        isSorted = false;
                        break;
                    }
                }
            }

            return isSorted;
        }

        /// <summary>
        /// Writes one value name for each group of MatchSize cards in the completed stack, joined
        /// by '-'. For example, 8 completed cards with a MatchSize of 4 give two names. The builder
        /// is cleared first, and the return value is whether the game is complete.
        /// </summary>
        public static System.Boolean BuildHint(CardGame game, StringBuilder hintBuilder)
        {
            hintBuilder.Clear();

            // Steps by MatchSize, so only the first card of each completed group is read.
            for (System.Int32 i = 0; i < game.Board.CompletedStack.Count; i += game.MatchSize)
            {
                if (hintBuilder.Length != 0)
                {
                    hintBuilder.Append('-');
                }
                CardValue value = game.Board.CompletedStack.GetAt(i).Value;
                hintBuilder.Append(Card.GetValueName(value));
            }

            return game.IsComplete;
        }
    }
}
