-- Removes the rows that would break the unique indexes on node_id and local_path before they are
-- created: rows outside the sync folder ::SYNC_ROOT_PATH::, non-root rows holding the root's path,
-- and all but the newest row of each node id and of each local path.
delete from files where root <> 1 and local_path is not null and local_path not like '::SYNC_ROOT_PATH::%';
delete from files where root <> 1 and local_path = '::SYNC_ROOT_PATH::';
delete from files where node_id is not null and id not in (select max(id) from files where node_id is not null group by node_id);
delete from files where local_path is not null and id not in (select max(id) from files where local_path is not null group by local_path)
