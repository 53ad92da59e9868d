/*
 * Checks how the bridge's string, BSTR, list, tree and allocator helpers use the native heap,
 * mostly by comparing Module1.s_nHeapBlocks before and after each call. Structures come from
 * Native.New and strings from Native.A, both on that heap, so every free the bridge performs shows
 * up as a drop in the count. Tests run one at a time, so no other test moves the shared counter in
 * between.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using static Native;

public unsafe class MemoryTests
{
    [Fact]
    public void StringsAreCopiedAssignedAndFreed()
    {
        var source = New<ATL.CString>();
        Module1.Assign(source, A("photo.jpg"));
        // Constructing an HmString from a CString copies its text; reassigning both later shows
        // the copy follows the new value.
        var copy = Module1.Construct(New<HmString>(), source);
        Assert.Equal("photo.jpg", S(copy->m_pszData));
        Module1.Assign(source, A("album"));
        Module1.Assign(copy, source);
        Assert.Equal("album", S(copy->m_pszData));

        var bstr = New<_bstr_t>();
        var caption = A("caption");
        // Taken after the caption string exists, so the count covers only what Construct adds.
        int blocks = Module1.s_nHeapBlocks;
        Module1.Construct(bstr, caption);
        Assert.Equal("caption", new string(bstr->m_Data->m_wsz));
        // A new _bstr_t starts with m_RefCount 0 and m_wReserved 1, the owner count that releasing
        // counts down.
        Assert.Equal((0, 1), (bstr->m_Data->m_RefCount, bstr->m_Data->m_wReserved));
        // Freeing the last owner clears the pointer and returns the count to its start, so
        // everything Construct allocated is gone.
        Module1.Free(bstr);
        Assert.Equal(0, *(int*)bstr);
        Assert.Equal(blocks, Module1.s_nHeapBlocks);

        var data = Module1.Construct(bstr, caption)->m_Data;
        // A heap block is parked in the second field; freeing the Data_t directly zeroes its
        // string and that field and ends one block above the start.
        data->m_RefCount = (int)A("caption");
        Module1.Free(data);
        Assert.True(*(int*)data == 0 && data->m_RefCount == 0);
        Assert.Equal(blocks + 1, Module1.s_nHeapBlocks);

        var com = New<ATL.CComBSTR>();
        char* first = Module1.SysAllocString("first"), second = Module1.SysAllocString("second");
        blocks = Module1.s_nHeapBlocks;
        com->m_str = first;
        // Attaching the pointer already held must not free it, so the text survives; attaching
        // second then frees first, one block down.
        Module1.Attach(com, first);
        Assert.Equal("first", new string(com->m_str));
        Module1.Attach(com, second);
        Assert.Equal("second", new string(com->m_str));
        Assert.Equal(blocks - 1, Module1.s_nHeapBlocks);
        // Destruct frees second as well, two below the count taken after both were allocated.
        Module1.Destruct(com);
        Assert.Equal(blocks - 2, Module1.s_nHeapBlocks);
    }

    /// <summary>
    /// An MFC plex block: an 8-byte header whose first word links the next block, then the nodes.
    /// </summary>
    static byte* Plex(int nodes, int nodeSize)
    {
        return (byte*)Module1.@new(8 + nodes * nodeSize);
    }

    [Fact]
    public void MfcListsFreeTheirElementsAndBlocks()
    {
        var list = New<CStringList>();
        var block = Plex(2, sizeof(CStringList.CNode));
        CStringList.CNode* node1 = (CStringList.CNode*)(block + 8), node2 = node1 + 1;
        node1->_Next = node2;
        node2->_Prev = node1;
        Module1.Assign(&node1->_Myval, A("a"));
        Module1.Assign(&node2->_Myval, A("b"));
        list->_Myhead = node1;
        list->_Mytail = node2;
        list->_Mysize = 2;
        list->_Pfirstblock = (int)block;
        int blocks = Module1.s_nHeapBlocks;
        Module1.RemoveAll(list);
        // Three blocks go, the two node strings and the plex block, and the head, size and block
        // chain are reset.
        Assert.Equal(blocks - 3, Module1.s_nHeapBlocks);
        Assert.True(list->_Myhead == null && list->_Mysize == 0 && list->_Pfirstblock == 0);

        var pairs = New<CList<CStringPair>>();
        block = Plex(1, sizeof(CList<CStringPair>.CNode));
        var pair = (CList<CStringPair>.CNode*)(block + 8);
        Module1.Assign(&pair->_Myval.second, A("value"));
        pairs->_Myhead = pairs->_Mytail = pair;
        pairs->_Pfirstblock = block;
        var strings = New<CList<ATL.CString>>();
        block = Plex(1, sizeof(CList<ATL.CString>.CNode));
        var text = (CList<ATL.CString>.CNode*)(block + 8);
        Module1.Assign(&text->_Myval, A("text"));
        strings->_Myhead = strings->_Mytail = text;
        strings->_Pfirstblock = block;
        var ints = New<CList<int>>();
        ints->_Pfirstblock = Plex(1, sizeof(CList<int>.CNode));
        ints->_Myhead = (CList<int>.CNode*)((byte*)ints->_Pfirstblock + 8);

        blocks = Module1.s_nHeapBlocks;
        Module1.RemoveAll(pairs);
        Module1.RemoveAll(strings);
        Module1.RemoveAll(ints);
        // Five blocks go: the pair's second string, the text string and the three plex blocks; the
        // pair's first string is 0 and the int node holds no string.
        Assert.Equal(blocks - 5, Module1.s_nHeapBlocks);
        Assert.True(pairs->_Myhead == null && strings->_Pfirstblock == null && ints->_Mytail == null && ints->_Mysize == 0);
    }

    [Fact]
    public void TreesAndListsFreeTheirNodesAndHeads()
    {
        // A null allocator still yields a head node that is its own left, parent and right, with
        // _Isnil set.
        var tree = Module1.Construct(New<std._Tree_val>(), null);
        var head = tree->_Myhead;
        Assert.True(head->_Isnil == 1 && head->_Left == head && head->_Right == head);
        std._Tree_node* root = New<std._Tree_node>(), left = New<std._Tree_node>();
        root->_Left = left;
        // Children pointing at the head mark leaves, where Erase stops.
        root->_Right = left->_Left = left->_Right = head;
        Module1.Assign(&root->_Myval, A("root"));
        Module1.Assign(&left->_Myval, A("left"));

        var list = New<std._List_val>();
        int blocks = Module1.s_nHeapBlocks;
        Module1.Erase((std._Tree*)tree, root);
        // Four blocks go, both nodes and their two strings; the head stays for FreeHeadNode.
        Assert.Equal(blocks - 4, Module1.s_nHeapBlocks);
        Module1.FreeHeadNode(tree);
        list->_Myhead = Module1.Allocate(1, 12, false);
        Module1.FreeHeadNode(list);
        // The tree head goes (−5), a 12-byte list head is allocated (−4) and freed again, ending
        // at −5.
        Assert.Equal(blocks - 5, Module1.s_nHeapBlocks);
    }

    [Fact]
    public void LargeBlocksAreAlignedAndOversizedCountsRefused()
    {
        int blocks = Module1.s_nHeapBlocks;
        var large = (byte*)Module1.Allocate(1024, 8, true);
        // The 8192-byte request, 1024 elements of 8, comes back on a 32-byte boundary; a zero
        // count gives null and takes no block.
        Assert.Equal(0, (int)large & 31);
        var small = Module1.Allocate(3, 4, true);
        Assert.True(Module1.Allocate(0, 4, true) == null);
        Assert.Equal(blocks + 2, Module1.s_nHeapBlocks);

        // A pointer other than the one handed out is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => Module1.Deallocate(large + 8, 1024, 8));
        Module1.Deallocate(large, 1024, 8);
        Module1.Deallocate(small, 3, 4);
        Assert.Equal(blocks, Module1.s_nHeapBlocks);

        // 0x40000000 elements of 8 bytes is 2^33 bytes, beyond 32 bits; 0x7FFFFFF8 single aligned
        // bytes is refused too.
        Assert.Throws<OutOfMemoryException>(() => { Module1.Allocate(0x40000000, 8, false); });
        Assert.Throws<OutOfMemoryException>(() => { Module1.Allocate(0x7FFFFFF8, 1, true); });
    }

    [Fact]
    public void FailedResultsBecomeMemoryOrOleExceptions()
    {
        // E_OUTOFMEMORY (0x8007000E) becomes OutOfMemoryException, while a failure such as E_FAIL
        // becomes a COMException carrying the same HRESULT.
        Assert.Throws<OutOfMemoryException>(() => Module1.ThrowError(unchecked((int)0x8007000E)));
        Assert.Equal(unchecked((int)0x80004005), Assert.Throws<COMException>(() => Module1.ThrowError(unchecked((int)0x80004005))).ErrorCode);
    }
}
