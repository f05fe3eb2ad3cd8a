-- Adds a files row for every available cloud file and folder below the root (outside excluded
-- folders) that has none yet. Runs on a connection with the cloud database attached as clouddb and
-- the sync database as syncdb. The rows have no local path yet: local_parent_path is relative to
-- the sync folder (the caller prefixes it) and _:/:_ stands for the directory separator.
-- Rows are Waiting downloads (folders: the folder transfer type) with cloud_status 0, which the
-- caller turns into ColdBoot. Dates are .NET ticks, as the mapped tables store them.
with recursive tree (id, path) as (
    select n.id, '' from clouddb.nodes n where n.isRoot = 1
    union all
    select child.id, tree.path || '_:/:_' || child.name
    from tree
        inner join clouddb.node_parents np on np.node_parent_id = tree.id
        inner join clouddb.nodes child on child.id = np.node_id
    where child.kind = 'FOLDER'
        and child.status = 'AVAILABLE'
        and child.id not in (select e.node_id from syncdb.excluded_folders e where e.node_id is not null)
)
insert or ignore into syncdb.files (node_id, local_name, local_parent_path, target_type, status, reported_status,
    cloud_status, transfer_type, size, created_date, modified_date, status_changed, changed, root, retries,
    error_code, retry_reason)
select n.id, n.name, tree.path,
    case n.kind when 'FOLDER' then 2 else 1 end,
    1, 1, 0,
    case n.kind when 'FOLDER' then 4 else 1024 end,
    ifnull(n.content_size, 0), n.createdDate, n.modifiedDate,
    (strftime('%s', 'now') + 62135596800) * 10000000,
    (strftime('%s', 'now') + 62135596800) * 10000000,
    0, 0, 0, 0
from tree
    inner join clouddb.node_parents np on np.node_parent_id = tree.id
    inner join clouddb.nodes n on n.id = np.node_id
where n.kind in ('FILE', 'FOLDER')
    and n.status = 'AVAILABLE'
    and n.id not in (select e.node_id from syncdb.excluded_folders e where e.node_id is not null)
    and not exists (select 1 from syncdb.files f where f.node_id = n.id)
